/// <summary>
/// Holds a named time span with absolute start and end dates and a start relative to a scenario,
/// and tests whether a game time falls inside it.
/// </summary>
public class ObjectTimed
{
	private string id = "";

	private string name = "";

	private long relativeStartDate;

	private long startDate;

	private long endDate;

	private long duration;

	public string getId()
	{
		return id;
	}

	public void setId(string id)
	{
		this.id = id;
	}

	public string getName()
	{
		return name;
	}

	public long getRelativeStartDate()
	{
		return relativeStartDate;
	}

	public long getStartDate()
	{
		return startDate;
	}

	public void setStartDate(long startDate)
	{
		this.startDate = startDate;
		// Duration follows both setters, but relativeStartDate is not recomputed, so isInside
		// keeps the old relative start.
		duration = endDate - this.startDate;
	}

	public long getEndDate()
	{
		return endDate;
	}

	public void setEndDate(long endDate)
	{
		this.endDate = endDate;
		duration = this.endDate - startDate;
	}

	public long getDuration()
	{
		return duration;
	}

	public ObjectTimed()
	{
	}

	public ObjectTimed(string id, string name, long scenarioStartDate, long startDate, long endDate)
	{
		this.id = id ?? "";
		this.name = name;
		// A scenario start of 1000, start 1200 and end 1500 give a relative start of 200 and a
		// duration of 300.
		relativeStartDate = startDate - scenarioStartDate;
		this.startDate = startDate;
		this.endDate = endDate;
		duration = endDate - startDate;
	}

	public virtual bool isInside(double currentGameTime)
	{
		// Both ends are inclusive; with the example above, times 200 through 500 count as inside.
		return currentGameTime >= relativeStartDate && currentGameTime <= relativeStartDate + duration;
	}

	public void readBinaryVR(ViSuSerializing.BinaryReaderFromJava dis, string versionId)
	{
		if (dis == null)
		{
			return;
		}
		try
		{
			id = dis.ReadString();
			name = dis.ReadString();
			relativeStartDate = dis.ReadInt64();
			// Only id, name, relative start and duration come from the stream; the absolute dates
			// stay as they were, and read errors are ignored.
			duration = dis.ReadInt64();
		}
		catch (System.Exception)
		{
		}
	}
}
