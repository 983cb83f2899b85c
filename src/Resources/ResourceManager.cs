using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;

namespace DRAVEVIO.Robotics.Paint.Resources
{
	/// <summary>
	/// Loads the XML resource files from the resource folder next to the library. A resource set
	/// is named after the consumer's assembly and read from "&lt;name&gt;.&lt;language&gt;.xml",
	/// else "&lt;name&gt;.xml". Each set is loaded once and reloaded when the language changes.
	/// </summary>
	public class ResourceManager
	{
		private static readonly ResourceManager m_Instance = new ResourceManager();

		public static ResourceManager Instance { get { return m_Instance; } }

		private readonly Dictionary<string, Resources> m_Loaded = new Dictionary<string, Resources>();
		private Language m_Language = new Language("en");

		public event Handler<ResourceManager, Language> LanguageChanged;

		/// <summary>
		/// Setting another language reloads every loaded set, then raises LanguageChanged.
		/// </summary>
		public Language Language
		{
			get { return m_Language; }
			set
			{
				if (value == null || value.Equals(m_Language)) return;
				m_Language = value;
				lock (m_Loaded)
				{
					foreach (KeyValuePair<string, Resources> pair in m_Loaded)
					{
						pair.Value.Load(FindFile(pair.Key), m_Language);
					}
				}
				Handler<ResourceManager, Language> handler = LanguageChanged;
				if (handler != null) handler(this, m_Language);
			}
		}

		public Resources LoadResources(object consumer)
		{
			return LoadResources(consumer as Type ?? consumer.GetType());
		}

		public Resources LoadResources(Type type)
		{
			return LoadResources(type.Assembly.GetName().Name);
		}

		/// <summary>
		/// Returns null when the set has no file.
		/// </summary>
		public Resources LoadResources(string name)
		{
			lock (m_Loaded)
			{
				Resources resources;
				if (m_Loaded.TryGetValue(name, out resources)) return resources;
				string file = FindFile(name);
				if (file == null)
				{
					Log.Msg(Log.Severity.DEBUG_WARNING, "ResourceManager::LoadResources(" + name + "): no resource file");
					return null;
				}
				resources = new Resources();
				resources.Load(file, m_Language);
				m_Loaded.Add(name, resources);
				return resources;
			}
		}

		public Bitmap LoadBitmap(string path)
		{
			return new Bitmap(path);
		}

		private string FindFile(string name)
		{
			string file = TpuControlBase.ResourceFolder + name + "." + m_Language.Name + ".xml";
			if (File.Exists(file)) return file;
			file = TpuControlBase.ResourceFolder + name + ".xml";
			return File.Exists(file) ? file : null;
		}
	}
}
