/// <summary>
/// Represents one indexed point record: the abstract base turns per-axis and color getters into
/// vector forms, and the nested Default class holds the values in fields. A Default can be built
/// from any IRvSpatialIndexingRecord through its getters. realToMotor and motorToReal build such a
/// copy and then change only its coordinates, so the source record is not modified. The color a
/// Default reports carries its intensity in the alpha channel.
/// </summary>
public abstract class SimpleRvSpatialIndexingRecord : IRvSpatialIndexingRecord
{

    public class Default : SimpleRvSpatialIndexingRecord
    {

        internal UnityEngine.Vector3 m_ptCoords;
        /// <summary>
        /// Intensity is scaled by 255 for the color alpha and for the intensity byte, so values
        /// from 0 to 1 map to 0 to 255.
        /// </summary>
        internal float m_fIntensity = 0;
        internal int m_rgbColor = 0;
        internal int m_id = -1;
        internal DepthBufferPointQualityClass.DepthBufferPointQuality m_quality = DepthBufferPointQualityClass.DepthBufferPointQuality.UNDEFINED;
		public static readonly long[] EMPTY_LONG = new long[0];
		/// <summary>
		/// Starts empty, so getFlag throws IndexOutOfRangeException for any id until an array is
		/// assigned.
		/// </summary>
		internal long[] m_flags = new long[0];
		/// <summary>
		/// Stays negative infinity in every component until it is assigned or copied from another
		/// record.
		/// </summary>
		internal UnityEngine.Vector3 m_normal = UnityEngine.Vector3.negativeInfinity;
		internal float m_fFlagDist = 0;

        public Default() : base()
        {
            m_ptCoords = new UnityEngine.Vector3();
        }

        public Default(IRvSpatialIndexingRecord toCopy): base()
        {
            UnityEngine.Vector3 ptCoords = toCopy.getCoords();
            this.m_ptCoords = new UnityEngine.Vector3(ptCoords.x, ptCoords.y, ptCoords.z);
            this.m_fIntensity = toCopy.getIntensity();
            this.m_rgbColor = toCopy.getColor();
            this.m_id = toCopy.getId();
            this.m_quality = toCopy.getQuality();
			// The array reference is taken as returned, so a copy of a Default shares its flags
			// array with the source rather than holding its own.
			this.m_flags = toCopy.getFlags();
			this.m_normal = toCopy.getNormal();
        }

        public override float getX()
        {
            return m_ptCoords.x;
        }

        public override float getY()
        {
            return m_ptCoords.y;
        }

        public override float getZ()
        {
            return m_ptCoords.z;
        }

        public override float getIntensity()
        {
            return m_fIntensity;
        }

        public override int getColor()
        {
			// The stored color's alpha is replaced by intensity times 255, truncated: intensity
			// 0.5 gives 127 and intensity 1 gives 255.
			return RvUtilImage.setChannel(m_rgbColor, RvUtilImage.CHANNEL.ALPHA, (int)(m_fIntensity * 255));
        }

        public override int getId()
        {
            return m_id;
        }

        public override DepthBufferPointQualityClass.DepthBufferPointQuality getQuality()
        {
            return m_quality;
        }

        public override float GetFlagDist()
        {
            return m_fFlagDist;
        }

        public override long[] getFlags()
        {
			return m_flags;
		}

        public override long getFlag(int id)
        {
			return m_flags[id];
		}

        public override UnityEngine.Vector3 getNormal()
        {
            return m_normal;
        }

        /// <summary>
        /// Works on a copy and leaves this record untouched; motorToReal below does the reverse.
        /// </summary>
        public override IRvSpatialIndexingRecord realToMotor(float originX, float originY, float originZ)
        {
            Default ret = new Default(this);
            ret.m_ptCoords = RvUtil.realCoordinates2MotorCoordinates(ret.m_ptCoords, originX, originY, originZ);
            return ret;
        }

        public override IRvSpatialIndexingRecord motorToReal(float originX, float originY, float originZ)
        {
            Default ret = new Default(this);
            ret.m_ptCoords = RvUtil.motorCoordinates2RealCoordinates(ret.m_ptCoords, originX, originY, originZ);
            return ret;
        }
	}

	public abstract float getX();

	public abstract float getY();

	public abstract float getZ();

	public abstract float getIntensity();

	public abstract int getColor();

	public abstract int getId();

	public virtual int getIntensityByte()
	{
		// Uses the same scaling as the Default color alpha, and nothing clamps it, so intensities
		// above 1 or below 0 fall outside 0 to 255.
		return (int)(byte.MaxValue * getIntensity());
	}

	public UnityEngine.Vector3 getCoords()
	{
		return new UnityEngine.Vector3(getX(), getY(), getZ());
	}

	public UnityEngine.Vector3 getCoordsD()
	{
		return new UnityEngine.Vector3(getX(), getY(), getZ());
	}

	public UnityEngine.Vector4 getPtLum()
	{
		// The packed integer color becomes the float w component alongside the coordinates.
		return new UnityEngine.Vector4(getX(), getY(), getZ(), getColor());
	}

	public UnityEngine.Vector4 getPtLumD()
	{
		return new UnityEngine.Vector4(getX(), getY(), getZ(), getColor());
	}

	public UnityEngine.Vector4 getPtLumCopy()
	{
		// Calls getPtLum once per component; the result matches a single getPtLum call because
		// Vector4 is a value type.
		return new UnityEngine.Vector4(getPtLum().x, getPtLum().y, getPtLum().z, getPtLum().w);
	}

    public abstract DepthBufferPointQualityClass.DepthBufferPointQuality getQuality();

    public abstract float GetFlagDist();

    public abstract long[] getFlags();

    public abstract long getFlag(int id);

    public abstract UnityEngine.Vector3 getNormal();

    public abstract IRvSpatialIndexingRecord realToMotor(float originX, float originY, float originZ);

    public abstract IRvSpatialIndexingRecord motorToReal(float originX, float originY, float originZ);

}
