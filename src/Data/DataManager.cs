namespace DRAVEVIO.Robotics.Paint.Data
{
	/// <summary>
	/// The application's data access; the library only names the type (ITpuApplication.DataManager).
	/// </summary>
	public class DataManager
	{
	}
}
