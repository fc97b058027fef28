/*
 * Round-trips models through the MSZ serializers and the item reader. A whole group tree is saved
 * to a file and loaded back, and single items are written to a byte stream with writeBinary and
 * rebuilt by RvDEItemHelper from the bytes alone, so the right class must come back. The last test
 * checks that a file that is not a model is turned down. Each test instance gets its own temporary
 * folder, made by the constructor and deleted with all its contents by Dispose, so files from one
 * test never reach another.
 */
using System;
using System.IO;
using Script._3DModelDisplay;
using UnityEngine;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    public class ModelFileTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the folder name unique, so test instances running side by side never
        /// share or delete each other's files.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "models-" + Guid.NewGuid());

        public ModelFileTests() => Directory.CreateDirectory(m_folder);

        public void Dispose() => Directory.Delete(m_folder, true);

        [Fact]
        public void AModelTreeSavedAsAnMszReadsBackWithItsGroupsAndItems()
        {
            var site = new RvDEItemGroup { Name = "Site" };
            var measures = new RvDEItemGroup { Name = "Measures" };
            site.addChild(measures);
            var line = new RvLineItem { Name = "Gap" };
            // One vertex is added with a null second argument and one with a vector, so the final
            // vertex comparison covers both forms.
            line.AddVertex(new Vector3(1, 2, 3), null);
            line.AddVertex(new Vector3(4, 5, 6), new Vector3(4, 5, 0));
            measures.addChild(line);
            var file = new FileInfo(Path.Combine(m_folder, "site.msz"));

            // SaveToFile reports success as a bool; asserting it first makes a failed write fail
            // here rather than show up later as a bad load.
            Assert.True(new VSExportMSZ(site).SaveToFile(file));
            RvDEItemGroup read = new VSImportMSZ().LoadSynchronously(file);

            Assert.Equal("Site", read.Name);
            RvDEItemGroup readMeasures = Assert.Single(read.GetSubGroups());
            Assert.Equal("Measures", readMeasures.Name);
            // IsType proves the item is rebuilt as an RvLineItem, not only as some item of the
            // right name.
            var readLine = Assert.IsType<RvLineItem>(Assert.Single(readMeasures.GetItems()));
            Assert.Equal("Gap", readLine.Name);
            Assert.Equal(line.GetVertices(), readLine.GetVertices());
        }

        [Fact]
        public void AnItemIsReadBackAsTheClassItsIdNamesWithItsPlacementAndSize()
        {
            var box = new RvGenericBoxItem(1, 2, 3) { Name = "Box" };
            var placement = Matrix4x4.TRS(new Vector3(4, 5, 6), Quaternion.Euler(0, 30, 0), Vector3.one);
            // The placement is a translation of (4, 5, 6), a 30 degree turn about the vertical
            // axis and unit scale, so both the position and rotation parts of the matrix are
            // checked.
            box.setTransformationMatrix_DUM(placement);
            var bytes = new MemoryStream();
            // The writer here and the reader below get the same version string and format; the
            // bytes are read back with exactly that pair.
            box.writeBinary(new RvBinaryWriterToJava(bytes), "v1.1", VSImportMSZ.FORMAT_LIGHT);

            RvDEItem read = RvDEItemHelper.createItemInstanceBinary_rv3d(new BinaryReaderFromJava(bytes.ToArray()), "v1.1", VSImportMSZ.FORMAT_LIGHT);

            var readBox = Assert.IsType<RvGenericBoxItem>(read);
            Assert.Equal("Box", readBox.Name);
            // The 16 matrix entries are compared one by one to 4 decimal places, since the
            // rotation part is computed in floats and may differ in the last digits.
            for (int i = 0; i < 16; i++) Assert.Equal(placement[i], readBox.m_transformationMatrix[i], 4);
            Assert.True(Vector3.Distance(new Vector3(1, 2, 3), readBox.InnerScale) < 1e-4f);
        }

        // A square of two triangles of one material, laid out as RvMeshItem reads a mesh (the converter's ObjMeshItem).
        private class RedSquareItem : RvMeshItem
        {
            /// <summary>
            /// Writes this item's own payload after what writeBinary writes for every item, and
            /// returns the byte count by summing the return value of each write. The order is an
            /// identity transformation, a tag and the corner count 4, the four corners, four
            /// integers, then each face as its index count, its material string and its indices;
            /// the reader follows this order, so a field written out of place shifts every later
            /// one.
            /// </summary>
            protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
            {
                int bytes = RvMatrixTransformation.writeBinary(Matrix4x4.identity, w, version, format) + w.Write("c") + w.Write(4);
                foreach (var corner in new System.Numerics.Vector3[] { new(0, 0, 0), new(1, 0, 0), new(1, 1, 0), new(0, 1, 0) })
                    bytes += RvIoBinaryRV3D.writeCoordinatesBinary(w, corner);
                bytes += w.Write(0) + w.Write(0) + w.Write(1) + w.Write(2);
                foreach (int[] face in new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } })
                {
                    // Both faces carry the same material string, which is the case
                    // AMeshWhoseFacesShareAMaterialIsReadWhole checks.
                    bytes += w.Write(face.Length) + w.Write("red::[app]m: a=1 0 0");
                    foreach (int index in face) bytes += w.Write(index);
                }
                return bytes;
            }
        }

        [Fact]
        public void AMeshWhoseFacesShareAMaterialIsReadWhole()
        {
            // Reset clears engine state left by earlier tests before the scene is built.
            EngineLoop.Reset();
            MainScene.Build(); // the program's resources give the material its shader
            var bytes = new MemoryStream();
            new RedSquareItem { Name = "Plate" }.writeBinary(new RvBinaryWriterToJava(bytes), "v1.1", VSImportMSZ.FORMAT_LIGHT);

            RvDEItem read = RvDEItemHelper.createItemInstanceBinary_rv3d(new BinaryReaderFromJava(bytes.ToArray()), "v1.1", VSImportMSZ.FORMAT_LIGHT, bKeepMeshes: true);

            var mesh = Assert.IsType<RvMeshItem>(read);
            Assert.Equal("Plate", mesh.Name);
            // isFullyCreated confirms the mesh read with bKeepMeshes set was built completely, not
            // only that an RvMeshItem came back.
            Assert.True(mesh.isFullyCreated());
        }

        [Fact]
        public void AFileOfAnUnknownFormatIsNotRead()
        {
            var file = new FileInfo(Path.Combine(m_folder, "site.txt"));
            File.WriteAllText(file.FullName, "not a model");
            // A .txt file of plain text makes LoadSynchronously return null instead of throwing.
            Assert.Null(new VSImportMSZ().LoadSynchronously(file));
        }
    }
}
