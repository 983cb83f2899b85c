using System.IO;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
	/// <summary>
	/// Gives access to the files under a root folder on disk; paths are relative to that root.
	/// </summary>
	public class FileServices
	{
		private string m_strRoot;

		public FileServices(string rootFolder)
		{
			m_strRoot = rootFolder;
		}

		public File GetFile(string path)
		{
			return new File(System.IO.Path.Combine(m_strRoot, path.TrimStart('/', '\\')));
		}
	}

	/// <summary>
	/// One file of a FileServices root.
	/// </summary>
	public class File
	{
		private string m_strFullPath;

		internal File(string fullPath)
		{
			m_strFullPath = fullPath;
		}

		/// <summary>
		/// Opens the file for reading; the stream is seekable. A missing file throws.
		/// </summary>
		public Stream GetReadStream()
		{
			return new FileStream(m_strFullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
		}
	}
}
