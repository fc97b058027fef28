/*
 * Loads, stores and displays a line primitive. The line is a list of vertices, each a real
 * position with an optional constrained one, plus four shape flags. readBinarySpecificData fills
 * the vertex manager and the flags from the stream, and writeBinarySpecificData writes them back
 * in the same order. On first display, CreateGameObjectFor turns them into a VSLine and registers
 * it with the global 3D manager. UpdateWith replaces all vertices from a list of points.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Script._3DModelDisplay;
using Script;
using Script._RV;
using Script.Util;


public class RvLineItem : RvDEItem
{
    /// <summary>
    /// Shape flags, read and written in this field order. After a full read, a surface is always
    /// closed and a rectangle is always a closed surface.
    /// </summary>
    protected bool m_bCloseLine = false;
    protected bool m_bisSegment = false;
    protected bool m_bisSurface = false;
    protected bool m_bisRectangle = false;
    public static readonly int classId = 3105;
    public override string type()
    {
        return "LineItem";
    }
    public override int getClassId()
    {
        return classId;
    }

    /// <summary>
    /// Display line. It stays null until CreateGameObjectFor builds it, unless one is passed to the
    /// constructor, in which case no new one is built.
    /// </summary>
    VSLine m_vsLine;
    public VSLine VsLine { get => m_vsLine; }


    public RvLineItem() : this(null) {}

    protected RvLineEigenVertexManager m_vertexManagers = new RvLineEigenVertexManager();

    /// <summary>
    /// The parameterless constructor chains here with null. Line items are displayable, unlike the
    /// other primitives' defaults.
    /// </summary>
    public RvLineItem( VSLine source = null ) {
        m_isDisplayable = true;
        m_vsLine = source;
    }
    
    public override void readBinarySpecificData( 
            ViSuSerializing.BinaryReaderFromJava dis , 
            string versionId , 
            string format , 
            bool bSkip , 
            Script.AnalyzingTools.Model3dLoaderAnalyzer model3dLoaderAnalyzer = null 
        )
    {

        if (model3dLoaderAnalyzer != null)
        {
            // Timing starts before any read, so the measured span includes the vertex block.
            model3dLoaderAnalyzer.StartCounting(Script.AnalyzingTools.Analyzable.RvLineItemTime);
        }

        string vID = ( versionId is null ? "V1.0" : versionId ).Trim().ToLower();

        try
        {
            if (!bSkip)
            {
                m_vertexManagers.readBinary(dis, versionId , format , bSkip);

                m_bCloseLine = dis.ReadBoolean();
                m_bisSegment = dis.ReadBoolean();
                m_bisSurface = dis.ReadBoolean();
                m_bisRectangle = dis.ReadBoolean();

                // The flags are normalised. For example, stored flags (closed false, segment
                // false, surface false, rectangle true) end as closed true and surface true, and
                // the writer later saves those normalised values.
                if (m_bisSurface)
                    m_bCloseLine = true;


                if (m_bisRectangle)
                {
                    m_bisSurface = true;
                    m_bCloseLine = true;
                }

                // Reached only when every field was read. An exception above leaves the item not
                // marked fully created.
                setFullyCreated(true);

            }
            else
            { 
                // The skip path still consumes the vertex block and the four booleans, so the
                // stream stays aligned for whatever follows.
                m_vertexManagers.readBinary(dis, versionId, format, bSkip);

                dis.ReadBoolean();
                dis.ReadBoolean();
                dis.ReadBoolean();
                dis.ReadBoolean();
            }

        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }

        if (model3dLoaderAnalyzer != null)
        {
            // This sits after the catch, so timing is closed even when reading fails.
            model3dLoaderAnalyzer.EndCounting(Script.AnalyzingTools.Analyzable.RvLineItemTime);
        }

    }

    protected override int writeBinarySpecificData(ViSuSerializing.RvBinaryWriterToJava w, string version, string format)
    {
        // Adds up whatever each write returns, writing in the same order the reader expects.
        int ok = 0;
        ok += m_vertexManagers.writeBinary( w , version , format );
        ok += w.Write(m_bCloseLine);
        ok += w.Write(m_bisSegment);
        ok += w.Write(m_bisSurface);
        ok += w.Write(m_bisRectangle);
        return ok;
    }

    public int AddVertex(Vector3 real, Vector3? constrained)
    {
        return m_vertexManagers.AddVertex(real, constrained);
    }
    public int AddVertex(int idx , Vector3 real, Vector3? constrained)
    {
        return m_vertexManagers.AddVertex(idx , real, constrained);
    }
    public List<( Vector3 , Vector3? )> GetVertices() 
    {
        return m_vertexManagers.GetCopy();
    }

    public override GameObject CreateGameObjectFor(VSDisplayContext context)
    {
        // Miniature displays get no object.
        if (context.displayType == VSDisplayContext.DisplayType.MINIATURE)
            return null;

        // To generate, it is the same as a display

        if (m_vsLine == null) 
        {
            Script.General.Managers.GlobalManager manager = Script.General.Managers.GlobalManager.Instance ;
            GameObject gameObject = GameObject.Instantiate(manager.GetResources().linePrefab);
            m_vsLine = new VSLine( this , gameObject );

            // The vertices are pushed into the new line, with the negation of Locked as the second
            // argument.
            m_vertexManagers.Fill(m_vsLine , !Locked);

            manager.Manager3D.AddLine( m_vsLine );
        }

        // Later calls skip the creation block and return the same representation.
        return m_vsLine.Representation;
    }

    public override void FillGameObjectFor( VSDisplayContext theRepresentation , GameObject toSet ) {
        VSLine line = toSet.GetComponent<Script.Tools.Measures.LineDrawer>()?.m_line;
        // Only acts on the object built by CreateGameObjectFor. Any other object, or one without a
        // LineDrawer, is left untouched with a warning.
        if (line is null || line != m_vsLine )
        {
            Debug.LogWarning("VSLine is not the one we created.");
            return ;
        }

        if ( Locked )
            return;
        
    }
    public void UpdateWith(List<VSPoint> listOfPoints) {
        // This replaces rather than appends. Each point's Position becomes the real vertex and its
        // ProjectedPosition the constrained one, in list order. An empty list leaves no vertices.
        m_vertexManagers.Clear();
        foreach (var p in listOfPoints) { AddVertex(p.Position, p.ProjectedPosition); }
    }
    
}
