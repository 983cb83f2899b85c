using System;
using System.Runtime.InteropServices;
using System.Reflection;


namespace DRAVEVIO.Robotics.Paint.TPU
{
	/// <summary>
	/// Attribute that names a class implementing the ITpuAccessibility interface and
	/// provides its instantiation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false), ComVisible(false)]
	public class TpuAccessible : System.Attribute
	{
		/// <summary>
		/// The full name of the implementing type, e.g.
		/// 
		/// "DRAVEVIO.Robotics.Paint.TPU.Controls.ExercisePropertiesImpl",
		/// 
		/// The part before the last '.' is used as the name of the assembly to load.
		/// 
		/// Examples:
		/// [TpuAccessible("&lt;some namespace&gt;.&lt;ITpuAccessibility extending type&gt;")]
		/// </summary>
		string m_Implementation;

		/// <summary>Decodes the implementation string into the attribute's associated implementation.
		/// </summary>
		/// <returns>The created implementation, or null if it could not be created.</returns>
		internal ITpuAccessibility Implementation
		{
			get
			{

				// Everything before the last dot is taken as the assembly name, so the namespace
				// must match the assembly name; a name with no dot is rejected.
				int nIndex = m_Implementation.LastIndexOf(".");
				if (nIndex < 0)
				{
					Logging.Log.Msg(Logging.Log.Severity.Error, this.ToString() + "::Implementation{get}: Full namespace required.");
					return null;
				}

				string strAssembly = m_Implementation.Substring(0, nIndex);
				// A leading dot leaves an empty assembly name.
				if (strAssembly.Length == 0)
				{
					Logging.Log.Msg(Logging.Log.Severity.Error, this.ToString() + "::Implementation{get}: no ITpuAccessibility interface specified.");
					return null;
				}

				
				// Assembly.Load throws if the assembly cannot be found, so the log path below is
				// only for a null result; an exception reaches the caller.
				Assembly objAssembly = Assembly.Load(strAssembly);
				if (objAssembly == null)
				{
					Logging.Log.Msg(Logging.Log.Severity.Error, this.ToString() + "::Implementation{get}: couldn't load assmbly '" + m_Implementation + "'");
					return null;
				}
				// Each read creates a new instance. Null is returned when the type is missing or
				// does not implement ITpuAccessibility.
				return objAssembly.CreateInstance(m_Implementation) as ITpuAccessibility;
			}


		}



		/// <summary>
		/// This constructor <strong>ONLY</strong>  accepts a string representation of the fully realized namespace which tells our
		/// engine which library contains the class and object we are going to instance, as well
		/// as how to proceed with the instancing (e.g. loading the assembly, calling
		/// CreateInstance, etc).
		/// </summary>
		/// <param name="implementation">namespace.objectTypeString</param>
		public TpuAccessible(string implementation)
		{
			// Kept as given; it is only checked when Implementation is read.
			m_Implementation = implementation;
		}
	}
}
