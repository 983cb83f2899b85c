namespace DRAVEVIO.Robotics.Paint
{
	/// <summary>
	/// Void delegates used for events and for posting work to the UI thread.
	/// </summary>
	public delegate void Handler();
	public delegate void Handler<T>(T value);
	public delegate void Handler<T1, T2>(T1 value1, T2 value2);
	public delegate void Handler<T1, T2, T3>(T1 value1, T2 value2, T3 value3);
}
