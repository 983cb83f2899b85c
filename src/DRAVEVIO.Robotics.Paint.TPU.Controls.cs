/*
 * Declares the contracts for a paint-robot pendant user interface and the enums they share.
 * ITpuApplication is the host: it holds the screens, routes key events, shows messages and
 * progress, loads resources and takes plug-ins. ITpuStartup and ITpuApplication each expose the
 * other, so startup code and plug-ins can reach the host through either one. Property-grid
 * interfaces describe a tree of items and modifiers that attach to a PropertyGrid.
 */
using DRAVEVIO.Robotics.Paint.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ItemArray = System.Collections.Generic.IList<DRAVEVIO.Robotics.Paint.TPU.Controls.ITpuPropertyItem>;
namespace DRAVEVIO.Robotics.Paint.TPU
{
	public interface ITpuApplication
	{
		Language Language { get; set; }
		ArrayList Screens { get; }
		bool ScreenSave { get; set; }
		/// <summary>
		/// EditorBrowsableState.Never hides the member from editor completion only, so callers can
		/// still use it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		Threading.WorkerThread WorkerThread { get; }
		object Hardware { get; }
		TpuWindowBase ActiveScreen { get; }
		TpuWindowBase ActiveChildScreen { get; }

		bool ActivateScreen(int Index);
		void ShowMenu();
		void ChildWindowChanged(object tpuWindow);
		Resources.Resources LoadResources(object consumerObject);
		void TpuKeyChar(TpuKeyEventArgs tpuKey);
		void TpuKeyDown(TpuKeyEventArgs tpuKey);
		void TpuKeyUp(TpuKeyEventArgs tpuKey);
		bool TpuKeyPressed(enumKeys tpuKey);
		Data.DataManager DataManager { get; }
		T GetObject<T>(string type);
		T GetObject<T>(string type, string assembly);
		void TpuShow(TpuWindowBase tpuWindow, string xml);
		void TpuShow(TpuWindowBase tpuWindow);
		[EditorBrowsable(EditorBrowsableState.Never)]
		void TpuFinishWindow(TpuWindowBase tpuWindow);
		void TpuShowMessage(string message);
		void TpuShowWaitingMessage(enumIndicatorText type);
		void TpuShowMessage(string message, enumIndicatorType type);
		void TpuSetProgress(int progress);
		void TpuHideMessage();
		IEnumerable DataObjects { get; }
		ITpuStartup TpuStartup { get; }
		Bitmap GenerateScreenDump();
		/// <summary>
		/// The plug-in passed here implements ITpuPlugIn, whose Initialize takes this application
		/// interface.
		/// </summary>
		void AddPlugIn(ITpuPlugIn plugIn);
		void SetShortcutMenu(Controls.TpuShortcutBar.TpuShortcutMenu menu);
		void UpdateShortcutMenu();
		void SetInfoText(string text);
		IEnumerable<KeyValuePair<string, int>> GetKeyPressData();
		void SetMenuUas(IMenuUas menuUas);
	}
	public interface ITpuStartup
	{
		ITpuApplication TpuApplication { get; }
		void Trace(string text);
		void Trace(string text, string text2);
		void SetProgress(int percentage);
	}
	public interface ITpuAutomation
	{
		event Handler<TpuKeyEventArgs> OnTpuKeyDown;
		event Handler<TpuKeyEventArgs> OnTpuKeyChar;
		event Handler<TpuKeyEventArgs> OnTpuKeyUp;
		event Handler<string> OnScreenDumpXml;
		event Handler<Bitmap> OnScreenDump;
		event Handler<TpuWindowBase> OnWindowActivated;
		event Handler<TpuPopupBase> OnPopupActivated;
		void TpuKey(TpuKeyEventArgs key);
		void RequestScreenDumpXml();
		void RequestScreenDump();
	}
    /// <summary>
    /// Initialize receives ITpuStartup, which exposes TpuApplication, so an initializer can reach
    /// the host and report progress through the same object.
    /// </summary>
    public interface ITpuInizializer
    {
        bool Initialize(ITpuStartup startup);
        string Description { get; }
    }

	public enum TpuPopupLocation
	{
		Center, Bottom
	}

	/// <summary>
	/// None is listed first, so it has the value 0 and is the default of any uninitialised enumKeys
	/// field.
	/// </summary>
	public enum enumKeys
	{
		None,
		Up, Down, Left, Right, Back, Enter, Menu, D1, D2, D3, D4, D5,
		Play, Stop, StepForward, StepBackward, Jog, Help,
		Shift,
		Joystick1, Joystick2,
	}

	public enum enumIndicatorText
	{
		Initialize, Wait
	}

	public enum enumIndicatorType
	{
		WaitingMessage, Information, Warning
	}

	/// <summary>
	/// Because the delegate returns bool, invoking a multicast instance returns only the last
	/// subscriber's result.
	/// </summary>
	public delegate bool TpuKeyEventHandler(object sender, enumKeys key);
}

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
	#region Flag specifying where to draw borders.

	/// <summary>
	/// Each side is a separate bit, so sides can be combined. For example, Left | Top gives 0x05,
	/// and All (0x0F) is the OR of all four sides.
	/// </summary>
	[Flags]
	public enum BorderFrame
	{
		None = 0x00, Left = 0x01, Right = 0x02, Top = 0x04, Bottom = 0x08, All = 0x0F
	}

	#endregion

	#region Rectangle style

	public enum RectangleStyle
	{
		Normal, Rounded, Negative
	}
	#endregion

    public enum NavigationDirection
    {
        Previous,
        Next,
        First,
        Last
    }

    /// <summary>
    /// With no access modifier this interface is internal, so only code in the same assembly can
    /// implement or use it.
    /// </summary>
    interface IFilter
    {
        bool IsValid(object target);
    }

    public interface ITpuPropertyItem
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Type of the property
        /// </summary>
        string Type { get; }
        /// <summary>
        /// Value of the property
        /// </summary>
        object Value { get; }
        bool Expanded { get; set; }
        /// <summary>
        /// Children of the property
        /// </summary>
        ItemArray Children { get; }

        bool ReadOnly { get; set; }
        object Tag { get; set; }

        SolidBrush BackgroundBrush { get; set; }
    }

    public interface ITpuPropertyItemModifyer
    {
        event Handler<ITpuPropertyItemModifyer, string> OnMessage;
        string Type { get; }
        /// <summary>
        /// Activate receives both the grid and the item, while Deactivate receives only the grid.
        /// </summary>
        void Activate(PropertyGrid propertyGrid, ITpuPropertyItem propertyItem);
        void Deactivate(PropertyGrid propertyGrid);
    }

    public enum PropertyGridNavigationDirection
    {
        Up, Down, Left, Right, Home, End
    }

}
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.SystemInfo
{
    public interface ISystemInfoNode
    {
        /// <summary>
        /// Init takes the host application and reports its outcome as a bool.
        /// </summary>
        bool Init(ITpuApplication iTpuApplication);
    }
}
namespace DRAVEVIO.Robotics.Paint.TPU
{
    public interface ITpuPlugIn
	{
        void Initialize(ITpuApplication iTpuApplication);
	}
}
