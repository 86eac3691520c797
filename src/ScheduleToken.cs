/// <summary>
/// Handle for a scheduled item; m_done is set when the scheduler pops it.
/// </summary>
public abstract class ScheduleToken
{
	public bool m_done = false;
	public bool Done
	{
		get { return m_done; }
	}
};
