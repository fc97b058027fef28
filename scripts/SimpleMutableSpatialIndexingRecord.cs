/*
 * Abstract base for mutable point records: subclasses supply storage through the abstract getters
 * and setters, and this class builds convenience operations on top of them. The set overloads
 * chain from coordinates and color up to id and quality. setColorRGB replaces the color while
 * keeping the current intensity, and realToMotor and motorToReal rewrite the coordinates in place
 * and return the same record. createDefault returns the nested
 * DefaultMutableSpatialIndexingRecord, which delegates all state to a
 * SimpleRvSpatialIndexingRecord.Default and keeps intensity in a float beside the color.
 */
using System;

public abstract class SimpleMutableSpatialIndexingRecord : IRvMutableSpatialIndexingRecord
{
    public abstract void setCoord(float x, float y, float z);
    public abstract void setNormal(UnityEngine.Vector3 normal);
    public abstract float GetFlagDist();
    public abstract void SetFlagDist(float value);

    public abstract void setFlags(long[] flags);
    public abstract void setFlag(long value, int flagID);

    public abstract void setColor(int c);
    public abstract void setColor(int i, int r, int g, int b);
    public abstract void setIntensity(float value);
    public abstract void setId(int id);
    public abstract void setQuality(DepthBufferPointQualityClass.DepthBufferPointQuality quality);

    // ---- Getters ----
    public abstract float getX();
    public abstract float getY();
    public abstract float getZ();
    public abstract float getIntensity();
    public abstract int getIntensityByte();
    public abstract int getColor();
    public abstract int getId();
    public abstract DepthBufferPointQualityClass.DepthBufferPointQuality getQuality();
    public abstract UnityEngine.Vector3 getCoords();
    public abstract UnityEngine.Vector3 getCoordsD();
    public abstract UnityEngine.Vector4 getPtLum();
    public abstract UnityEngine.Vector4 getPtLumD();
    public abstract UnityEngine.Vector4 getPtLumCopy();
    public abstract long[] getFlags();
    public abstract long getFlag(int id);
    public abstract UnityEngine.Vector3 getNormal();

    /// <summary>
    /// Default route for subclasses that keep intensity as a float, e.g. 128 becomes about 0.502;
    /// subclasses that keep intensity inside the color override this.
    /// </summary>
    public virtual void setIntensityByte(int value) {
        this.setIntensity(value / 255.0f);
    }

    /// <summary>
    /// Convenience method for setCoord(coords.x, coords.y, coords.z).
    /// </summary>
    /// <param name="coords"></param>
    public void setCoord(UnityEngine.Vector3 coords)
    {
        this.setCoord(coords.x, coords.y, coords.z);
    }

    /// <summary>
    /// Keeps only the low 24 bits of c, then writes the record's current intensity byte into the
    /// ALPHA channel, so intensity survives a color change.
    /// </summary>
    public void setColorRGB(int c)
    {
        int alpha = this.getIntensityByte();
        this.setColor(RvUtilImage.setChannel((c & 0xFFFFFF), RvUtilImage.CHANNEL.ALPHA, alpha));
    }

    /// <summary>
    /// The color is written after the coordinates, and the longer overloads add id and then quality
    /// after it.
    /// </summary>
    public void set(float x, float y, float z, int c)
    {
        this.setCoord(x, y, z);
        this.setColor(c);
    }

    public void set(float x, float y, float z, int c, int id)
    {
        this.set(x, y, z, c);
        this.setId(id);
    }

    public void set(float x, float y, float z, int c, int id, DepthBufferPointQualityClass.DepthBufferPointQuality quality)
    {
        this.set(x, y, z, c, id);
        this.setQuality(quality);
    }

    /// <summary>
    /// Copies position, color and id only; quality, flags, normal, flag distance and any separately
    /// kept intensity stay as they were on this record.
    /// </summary>
    public void set(IRvSpatialIndexingRecord rec)
    {
        this.set(rec.getX(), rec.getY(), rec.getZ(), rec.getColor(), rec.getId());
    }

    /// <summary>
    /// Converts the getCoordsD value and overwrites the coordinates, returning this record rather
    /// than a copy so calls can be chained.
    /// </summary>
    public IRvSpatialIndexingRecord realToMotor(float originX, float originY, float originZ)
    {
        this.setCoord(RvUtil.realCoordinates2MotorCoordinates(getCoordsD(), originX, originY, originZ));
        return this;
    }
    /// <summary>
    /// Mirrors realToMotor but starts from getCoords.
    /// </summary>
    public IRvSpatialIndexingRecord motorToReal(float originX, float originY, float originZ)
    {
        this.setCoord(RvUtil.motorCoordinates2RealCoordinates(getCoords(), originX, originY, originZ));
        return this;
    }

    public static IRvMutableSpatialIndexingRecord createDefault()
    {
        // Each call returns a new record with freshly created internals.
        return new DefaultMutableSpatialIndexingRecord();
    }

    public class DefaultMutableSpatialIndexingRecord : SimpleMutableSpatialIndexingRecord
    {
        /// <summary>
        /// Holds all of the record's state; each constructor replaces it, and the copy constructor
        /// fills it from toCopy.
        /// </summary>
        private SimpleRvSpatialIndexingRecord.Default m_internals = new SimpleRvSpatialIndexingRecord.Default();

        public DefaultMutableSpatialIndexingRecord(IRvSpatialIndexingRecord toCopy)
        {
            this.m_internals = new SimpleRvSpatialIndexingRecord.Default(toCopy);
        }
        public DefaultMutableSpatialIndexingRecord()
        {
            this.m_internals = new SimpleRvSpatialIndexingRecord.Default();
        }

        public override void setCoord(float x, float y, float z)
        {
            this.m_internals.m_ptCoords.Set(x, y, z);
        }

        public override void setColor(int c)
        {
            this.m_internals.m_rgbColor = c;
            // This overload also derives the float intensity from the color's ALPHA channel, e.g.
            // ALPHA 51 gives 0.2; the four-channel overload below leaves the float intensity
            // unchanged.
            this.m_internals.m_fIntensity = RvUtilImage.getChannel(c, RvUtilImage.CHANNEL.ALPHA) / 255.0f;
        }

        public override void setColor(int i, int r, int g, int b)
        {
            this.m_internals.m_rgbColor = RvUtilImage.toARGBFast(i, r, g, b);
        }

        public override void setIntensity(float value)
        {
            this.m_internals.m_fIntensity = value;
        }

        public override void setId(int id)
        {
            this.m_internals.m_id = id;
        }

        public override float GetFlagDist()
        {
            return m_internals.m_fFlagDist;
        }

        public override void SetFlagDist(float value)
        {
            m_internals.m_fFlagDist = value;
        }

        public override void setFlags(long[] flags)
        {
            // Keeps the caller's array, not a copy; setFlag writes into it and throws if no array
            // was set or flagID is outside it.
            this.m_internals.m_flags = flags;
        }

        public override void setFlag(long val, int flagID)
        {
            m_internals.m_flags[flagID] = val;
        }

        public override void setNormal(UnityEngine.Vector3 normal)
        {
            m_internals.m_normal = normal;
        }

        public override void setQuality(DepthBufferPointQualityClass.DepthBufferPointQuality quality)
        {
            m_internals.m_quality = quality;
        }

        public override float getX()
        {
            return m_internals.getX();
        }

        public override float getY()
        {
            return m_internals.getY();
        }

        public override float getZ()
        {
            return m_internals.getZ();
        }

        public override float getIntensity()
        {
            return m_internals.getIntensity();
        }

        public override int getColor()
        {
            return m_internals.getColor();
        }

        public override int getId()
        {
            return m_internals.getId();
        }

        public override DepthBufferPointQualityClass.DepthBufferPointQuality getQuality()
        {
            return m_internals.getQuality();
        }

        public override long[] getFlags()
        {
            return m_internals.getFlags();
        }

        public override long getFlag(int id)
        {
            return m_internals.getFlag(id);
        }

        public override UnityEngine.Vector3 getNormal()
        {
            return m_internals.getNormal();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public override void setIntensityByte(int value)
        {
            // Forwards to the base class, which turns the byte into a 0..1 float and stores it
            // through setIntensity.
            base.setIntensityByte(value);
        }

        public override int getIntensityByte()
        {
            return m_internals.getIntensityByte();
        }

        public override UnityEngine.Vector3 getCoords()
        {
            return m_internals.getCoords();
        }

        public override UnityEngine.Vector3 getCoordsD()
        {
            return m_internals.getCoordsD();
        }

        public override UnityEngine.Vector4 getPtLum()
        {
            return m_internals.getPtLum();
        }

        public override UnityEngine.Vector4 getPtLumD()
        {
            return m_internals.getPtLumD();
        }

        public override UnityEngine.Vector4 getPtLumCopy()
        {
            return m_internals.getPtLumCopy();
        }
    }
}
