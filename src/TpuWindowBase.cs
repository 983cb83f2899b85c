/*
 * Base window class for screens hosted by an ITpuApplication. Windows form a chain in which each
 * window may have one active child and one popup, and key events travel down that chain to the
 * deepest receiver. TpuShowWindow hands a new child to the root window, which initializes it,
 * makes itself the child's control parent and activates it; TpuDoneChildWindow undoes this and
 * reactivates the opener. Activation queues TpuInitializeData on the application's worker thread
 * and passes its result back to the UI thread, while deactivation runs TpuDeinitializeData on a
 * time-limited thread. Menu, icon and background come from the XML form resources, and
 * accessibility is combined from attached ITpuAccessibility objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Threading;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using static DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using DRAVEVIO.Robotics.Paint.TPU.Attributes;

namespace DRAVEVIO.Robotics.Paint.TPU
{
	[TpuScreen()]
	public class TpuWindowBase : TpuGuiBase
	{
        
        #region Private data

        /// <summary>
        /// Static, so it is loaded once by the first constructed window and then shared by every
        /// window; GetResourceString and OnUasNotGranted read from it.
        /// </summary>
        private static  DRAVEVIO.Robotics.Paint.Resources.Resources _resourceTpuWindowBase;

        #region Parent window

        /// <summary>
        /// Set by TpuShowWindow on the child it opens. Null marks a root window, which changes how
        /// TpuFinishWindow, TpuActivateWindow and the Back key behave.
        /// </summary>
        private TpuWindowBase _tpuParentWindow = null;

        #endregion

        #region Window icon image

        /// <summary>
        /// Window icon. TpuInitialize assigns it directly, without raising ImageChanged; SetIcon
        /// assigns it and raises the event.
        /// </summary>
        private Image    _imageWindow        = null;

        #endregion

        #region Background image

        private Image  _imageBackground = null;
        /// <summary>
        /// Drawing a background needs both the image and these attributes; SetBackground and
        /// resource loading set both.
        /// </summary>
        private System.Drawing.Imaging.ImageAttributes _imageArributesBackground = null;

        #endregion

        #region Internal/external window flag

        /// <summary>
        /// True when the window is shown as a docked child. TpuShowWindow then leaves the opener
        /// active instead of deactivating it, and TpuDoneChildWindow resets the flag.
        /// </summary>
        bool _internalWindow = false;

        #endregion

        #region Indicates, if undocked window is showing
            bool _showingInternalWindow = false;
        #endregion

        #region External shortcut menu

        /// <summary>
        /// When set, it takes precedence over _menu in the Menu property.
        /// </summary>
        private TpuShortcutMenu _menuExternal = null;

        #endregion

        #region Default shortcut menu

        /// <summary>
        /// Rebuilt by every LoadResources call from the form's Menu reference.
        /// </summary>
        private TpuShortcutMenu _menu = null;
        
        #endregion
        
        #region Window (Screen) priority

        private UInt32 _priorityLevel = 0;

        #endregion

        /// <summary>
        /// Backing delegate for ImageChanged, invoked by SetIcon.
        /// </summary>
        private System.EventHandler<EventArgs<Image>> _iconChanged;
        #endregion

        #region Construction

        /// <summary>
        /// Every field is reset before the attributes are read, so _tpuAccessibility already exists
        /// when AddAccessibilityHandler runs in the second block.
        /// </summary>
        public TpuWindowBase(): base()
		{
			try
			{
				
                _menu = null;
				_menuExternal = null;
				_activeChildWindow = null;
				_tpuParentWindow = null;

				m_wndActivePopupWindow = null;
                _isActive = false;
                _dismissable = true;
                _accessible = AccessibilityState.Access;
                _tpuAccessibility = new List<ITpuAccessibility>();

                // The null check means only the first window pays for loading; a failure is
                // logged, and the field stays null for the next window to retry.
                if (_resourceTpuWindowBase == null)
                {
                    _resourceTpuWindowBase = ResourceManager.Instance.LoadResources("DRAVEVIO.Robotics.Paint.TPU.Controls");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            // This is a separate try block, so a failed resource load above does not prevent the
            // accessibility handlers from being registered.
            try
            {
                // With inherit set to true, TpuAccessible attributes declared on base classes of
                // the concrete type count as well. Each one contributes its Implementation as a
                // handler, in the order the attributes are returned.
                foreach (System.Attribute attribute in this.GetType().GetCustomAttributes(true))
                {
                    TpuAccessible accessible = attribute as TpuAccessible;
                    if (accessible != null)
                    {
                        // The per-attribute try block keeps one faulty attribute from blocking the
                        // rest.
                        try
                        {
                            ITpuAccessibility impl = accessible.Implementation;
                            if (impl != null)
                                AddAccessibilityHandler(impl);
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
		}

		#endregion
		
		#region Public properties

		public UInt32 PriorityLevel
		{
			get
			{
				return _priorityLevel;
			}
			set
			{
				_priorityLevel = value;
			}
		}
		
		internal TpuWindowBase TpuParentWindow
		{
			get
			{
				return _tpuParentWindow;
			}
			set
			{
				_tpuParentWindow = value;
			}
		}
		public TpuWindowBase TpuGetParentWindow()
		{
			return _tpuParentWindow;
		}

		/// <summary>
		/// Both the image and the attributes are required; the painting methods test the same pair.
		/// </summary>
		public bool HasBackground
		{
			get
			{
				return (_imageBackground != null) && (_imageArributesBackground != null);
			}
		}

		public ITpuApplication TpuApplication
		{
			get
			{
				return m_iTpuApplication;
			}
		}

        /// <summary>
        /// The getter returns the external menu when set, otherwise the default one from resources.
        /// Setting null therefore falls back to the resource menu. In either case the application
        /// is told to refresh its shortcut bar.
        /// </summary>
        public TpuShortcutMenu Menu
        {
            get
            {
                if (_menuExternal != null)
                {
                    return _menuExternal;
                }

                return _menu;
            }
            set
            {
                _menuExternal = value;
                if (m_iTpuApplication != null)
                {
                    m_iTpuApplication.UpdateShortcutMenu();
                }
            }
        }

        public string ResourceFolder
        {
            get
            {
                return TpuControlBase.ResourceFolder;
            }
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Always creates fresh default ImageAttributes so that HasBackground becomes true.
        /// Invalidate repaints the window with the new image.
        /// </summary>
        protected void SetBackground(Image image)
		{
			_imageBackground = image;
			_imageArributesBackground = new System.Drawing.Imaging.ImageAttributes();
			Invalidate();
		}

		#endregion

        #region Private methods

        /// <summary>
        /// Returns the id itself when no resources are loaded, and an empty string when the lookup
        /// throws.
        /// </summary>
        private String GetResourceString(String id)
        {
            if (_resourceTpuWindowBase == null)
                return id;

            try
            {
                return _resourceTpuWindowBase.GetString(id);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return "";
            }
        }

		#endregion

		#region Protected methods

		/// <summary>
		/// Returns the namespace part of the type's full name. For example, "A.B.MainWindow" gives
		/// "A.B". A name without a dot makes LastIndexOf return -1, Remove throws, and the catch
		/// returns "".
		/// </summary>
		protected String GetAssemblyName()
		{
            try
            {
                String typename = GetType().ToString();

                typename = typename.Remove(typename.LastIndexOf('.'), typename.Length - typename.LastIndexOf('.'));

                return typename;
            }
            catch
            {
                return "";
            }
        }

		/// <summary>
		/// Gives the folder of the assembly executing this code, that is, the one declaring
		/// TpuWindowBase, not that of a derived window.
		/// </summary>
		protected String GetApplicationFolder()
		{
			String asm = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
			asm = System.IO.Path.GetDirectoryName(asm);
			return asm;
		}

        #endregion

        #region TpuKeyEvent

        /// <summary>
        /// Routing order is active child first, then popup, then the base handler. A window that
        /// has a child forwards the key and never sees it itself. The check against this guards
        /// against a window registered as its own child, which would recurse forever.
        /// </summary>
        internal override bool TpuKeyChar(TpuKeyEventArgs keyCode)
        {
            try
            {
                if ((_activeChildWindow != null) && (_activeChildWindow != this))
                {
                    return _activeChildWindow.TpuKeyChar(keyCode);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            TpuPopupBase popup = TpuGetActivePopupWindow();
            if (popup != null)
            {
                return popup.TpuKeyChar(keyCode);
            }

            if (base.TpuKeyChar(keyCode) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same routing order as TpuKeyChar, with one extra case after the base handler:
        /// Back on a child window that nobody consumed closes that window.
        /// </summary>
        internal override bool TpuKeyDown(TpuKeyEventArgs keyCode)
        {
            try
            {
                if ((_activeChildWindow != null) && (_activeChildWindow != this))
                {
                    return _activeChildWindow.TpuKeyDown(keyCode);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            if (m_wndActivePopupWindow != null)
            {
                return m_wndActivePopupWindow.TpuKeyDown(keyCode);
            }

            if (base.TpuKeyDown(keyCode) == true)
            {
                return true;
            }

            /* Hacks */
            if (keyCode.KeyData == enumKeys.Back && _tpuParentWindow != null)
            {
                if (_TpuCanCloseWindow())
                {
                    TpuFinishWindow();
                }
                return true;
            }
            /* End of hacks */

            return false;
        }

        /// <summary>
        /// An exception in an override counts as consent, so a failing check still lets the window
        /// close.
        /// </summary>
        private bool _TpuCanCloseWindow()
        {
            try
            {
                return TpuCanCloseWindow();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return true;
        }

        /// <summary>
        /// Uses the same child-then-popup-then-base routing as TpuKeyDown, without the Back
        /// handling.
        /// </summary>
        internal override bool TpuKeyUp(TpuKeyEventArgs keyCode)
        {
            try
            {
                if ((_activeChildWindow != null) && (_activeChildWindow != this))
                {
                    return _activeChildWindow.TpuKeyUp(keyCode);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            if (m_wndActivePopupWindow != null)
            {
                return m_wndActivePopupWindow.TpuKeyUp(keyCode);
            }

            if (base.TpuKeyUp(keyCode) == true)
            {
                return true;
            }
			return false;
		}

        #endregion

        #region Private methods

        /// <summary>
        /// The default does nothing; derived windows override it to react to shortcut commands.
        /// </summary>
        public virtual void OnTpuCommand(TpuShortcut sender)
        {
        }

        /// <summary>
        /// Method which defines action to do when UAS grant is not available
        /// When used, this method should be overriden
        /// </summary>
        public virtual void OnUasNotGranted(TpuShortcut sender)
        {
            // The warning text is the "UasNotGranted" resource string, formatted with the
            // shortcut's grant name as {0}.
            TpuShowMessage(String.Format(_resourceTpuWindowBase.GetString("UasNotGranted"), sender.GrantName), enumIndicatorType.Warning);
        }

        /// <summary>
        /// Called by the parent from TpuDoneChildWindow after the child has been hidden and
        /// deactivated.
        /// </summary>
        internal void Done()
		{
			TpuDone();
        }
        /// <summary>
        /// Called when the main window is about to be activated. Please refrain from putting
        /// any functionality of non-cosmetic or informative nature i here. Instead use 
        /// TpuInitializeData and TpuInitializeDataFinished.
        /// </summary>
        /// <param name="iTpuApplication">TPU application instance.</param>
        /// <param name="xmlConfiguration">Defines how to set up this instance.</param>
        /// <returns>TRUE if the initialization succeeded, in that case a TpuActivate will be issued; 
        /// FALSE otherwise, in that case no further action is taken.</returns>
		protected override bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
		{
			// The base must succeed first; only then is the application reference stored.
			if (base.TpuInitialize(iTpuApplication, xmlConfiguration) == false)
			{
				return false;
			}
			
			m_iTpuApplication = iTpuApplication;
			
			try
			{
				// A Valid override that returns false aborts initialization. An exception from it
				// is swallowed, and initialization continues as if the window were valid.
				if (Valid == false)
				{
					return false;
				}
			}
			catch
			{
			}

			try
			{
				// Only an XmlElement configuration is read. Null, or a node of another kind,
				// leaves the icon and background unchanged, and the method still returns true.
				if ((xmlConfiguration != null) && (xmlConfiguration is XmlElement))
				{
					XmlElement pElement = (XmlElement)xmlConfiguration;

					try
					{
						if (pElement.HasAttribute("Icon"))
						{
							// The attribute value is appended directly to ResourceFolder, with no
							// separator added. For example, a folder "res/" and Icon="win.gif"
							// give "res/win.gif".
							string file = ResourceFolder + pElement.GetAttribute("Icon");
							try
							{
								_imageWindow = ResourceManager.Instance.LoadBitmap(file);
							}
							catch (Exception ex)
							{
								Log.Exception(ex);
							}
						}
						if (pElement.HasAttribute("Background"))
						{
							try
							{
								_imageBackground = ResourceManager.Instance.LoadBitmap(ResourceFolder + pElement.GetAttribute("Background"));
								_imageArributesBackground = new System.Drawing.Imaging.ImageAttributes();
							}
							catch (Exception ex)
							{
								Log.Exception(ex);
							}
						}
					}
					catch (Exception ex)
					{
						Log.Exception(ex);
					}
				}
			}
			catch
			{
			}

			return true;
        }

        /// <summary>
        /// Runs after a successful TpuInitialize. The title is reset to the window name on every
        /// activation, so a title set earlier with SetWindowTitle is replaced here.
        /// </summary>
        protected override void TpuActivate()
        {
            base.TpuActivate();
            try
            {
                _tpuWindowTitle = GetWindowName();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            _isActive = true;
            Focus();

            // A popup left open while the window was inactive is activated again together with it.
            if (m_wndActivePopupWindow != null)
            {
                m_wndActivePopupWindow.Activate();
            }
        }

        /// <summary>
        /// An exception from base.Activate is logged, and the menu reset and data job still run.
        /// </summary>
        internal override void Activate()
        {
			try
			{
				base.Activate();
			}
			catch ( Exception ex)
			{
				Log.Exception(ex);
			}
            // Reading Handle forces the window handle to exist; InitializeData later depends on it
            // when it calls BeginInvoke from the worker thread.
            IntPtr hWnd = base.Handle;

            if (Menu != null)
            {
                Menu.Reset();
            }
            // Data initialization runs asynchronously, so Activate returns before
            // TpuInitializeData has finished.
            m_iTpuApplication.WorkerThread.AddJob(new JobInitialize(this));
        }

        /// <summary>
        /// Runs the deinitialization of a window's data on a time-limited thread.
        /// </summary>
        private class ThreadDeinitializeData : TimeLimitedThread
        {
            private TpuWindowBase m_tpuWindow;

            /// <summary>
            /// Stores the window and starts the thread.
            /// </summary>
            /// <param name="tpuWindow">a TpuWindowsBase</param>
            internal ThreadDeinitializeData( TpuWindowBase tpuWindow)
            {
                m_tpuWindow = tpuWindow;
                Start();
            }
            
            /// <summary>
            /// Deinitializes the data of the window.
            /// </summary>
            protected override void Main()
            {
               m_tpuWindow.DeinitializeData();
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// The order is deinitialization thread first, then base deactivation, then cancelling any
        /// popup. Because it is cancelled, the popup gets neither Deactivate nor TpuPopupFinished.
        /// </summary>
        internal override void Deactivate()
		{
            // Constructing the object already starts the thread, so TpuDeinitializeData may run
            // concurrently with the rest of this method.
            ThreadDeinitializeData tDeinitialize = 
                                    new ThreadDeinitializeData(this);
            base.Deactivate();
			if (m_wndActivePopupWindow != null)
			{
				TpuFinishPopup(true);
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Deactivates an open popup without removing it, so TpuActivate can reactivate it later.
		/// </summary>
		protected override void TpuDeactivate()
		{
			_isActive = false;
			if (m_wndActivePopupWindow != null)
			{
				m_wndActivePopupWindow.Deactivate();
			}
		}

		protected virtual void TpuDone()
        {
        }

        #endregion

        #region TpuFinishWindow

        /// <summary>
        /// A root window is closed by the application. A child window is detached, deactivated and
        /// finished by its parent. Dismissable is always true after this call.
        /// </summary>
        public void TpuFinishWindow()
        {
			_dismissable = true;
			if (_tpuParentWindow == null)
			{
				if (m_iTpuApplication != null)
				{
					TpuFinishPopup(false);
					m_iTpuApplication.TpuFinishWindow (this);
				}
			}
			else
			{
				try
				{
					TpuFinishPopup(false);
					_tpuParentWindow.TpuDoneChildWindow(this);
					// Sets the parent's key filter flag, which TpuFinishPopup also sets on its own
					// window when a popup closes.
					_tpuParentWindow.m_bFilterNextKeyEvents = true;
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
			}
        }

		/// <summary>
		/// Recurses down the chain of active children, so a window can close only if every
		/// descendant agrees. For example, root to A to B closes only if B and then A return true.
		/// </summary>
		public virtual bool TpuCanCloseWindow()
		{
			return (_activeChildWindow == null) || (_activeChildWindow == this) || (_activeChildWindow.TpuCanCloseWindow());
		}

        #endregion

        #region Window name

        /// <summary>
        /// Any exception from an override turns into an empty name.
        /// </summary>
        internal String GetWindowName()
        {
			try
			{
				return TpuGetWindowName();
			}
			catch
			{
			}
			return "";
		}

		protected virtual String TpuGetWindowName()
		{
			try
			{
				// Looks up the Form whose Name equals the full type name and reads its Text
				// attribute. A missing form node or attribute throws, and the control's Name is
				// used instead.
				return ((XmlNode) this.Resources.Xml).SelectSingleNode("/Resources/Forms/Form[@Name='" + this.GetType() + "']").Attributes["Text"].Value;
			}
			catch
			{
				return Name;
			}
		}

        #endregion

        #region Window title

        private string _tpuWindowTitle;

        internal String GetWindowTitle()
        {
			return TpuGetWindowTitle();
		}

        /// <summary>
        /// The add and remove accessors are Synchronized, so subscriptions from different threads
        /// are serialized on this instance. Raising the event takes no lock.
        /// </summary>
        private event EventHandler<TpuWindowBase, String> _tpuWindowTitleChanged;
        public event EventHandler<TpuWindowBase, String> TpuWindowTitleChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _tpuWindowTitleChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _tpuWindowTitleChanged -= value;
            }
        }

		protected virtual String TpuGetWindowTitle()
		{
			return _tpuWindowTitle;
		}

        /// <summary>
        /// Raises TpuWindowTitleChanged on every call, even when the title has not changed.
        /// </summary>
        public void SetWindowTitle(String title)
        {
            _tpuWindowTitle = title;

            if (_tpuWindowTitleChanged != null)
            {
                _tpuWindowTitleChanged(this, _tpuWindowTitle);
            }
        }

        #endregion

        #region Resource management

        /// <summary>
        /// Returns false, loading nothing, until an application is attached. If Resources is null,
        /// only the .gif icon fallback runs.
        /// </summary>
        public override bool LoadResources()
        {
            if (m_iTpuApplication == null)
            {
                return false;
            }

            if (this.Resources != null)
            {
                this.Resources.InitForm(this);

                String tpuWindowType = GetType().ToString();

                XmlElement formNode;

                // Finding and loading frames menu resource
                try
                {
                    // A new empty menu replaces the previous one even when the form has no Menu
                    // element, so a reload drops menu items that came from earlier resources.
                    _menu = new TpuShortcutMenu();

                    formNode = ((XmlNode)this.Resources.Xml).SelectSingleNode("/Resources/Forms/Form[@Name='" + tpuWindowType + "']/Menu") as XmlElement;
                    if (formNode != null)
                    {
                        // The form's Menu element only names the real menu through its ref
                        // attribute; the items themselves come from the Menus/Menu entry with that
                        // ID.
                        _menu.SetFromXml(((XmlNode)this.Resources.Xml).SelectSingleNode("/Resources/Menus/Menu[@ID='" + formNode.Attributes["ref"].Value + "']") as XmlElement);
                    }
                    m_iTpuApplication.UpdateShortcutMenu();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                // Finding and loading frames icon resource
                try
                {
                    formNode = ((XmlNode)this.Resources.Xml).SelectSingleNode("/Resources/Forms/Form[@Name='" + tpuWindowType + "']") as XmlElement;
                    if (formNode != null)
                    {
                        if (formNode.HasAttribute("Background"))
                        {
                            try
                            {
                                // Unlike TpuInitialize, this path creates the Bitmap directly
                                // rather than going through ResourceManager.
                                _imageBackground = new Bitmap(ResourceFolder + formNode.Attributes["Background"].Value);
                                _imageArributesBackground = new System.Drawing.Imaging.ImageAttributes();
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(ex);
                            }
                        }
                        if (formNode.HasAttribute("Icon"))
                        {
                            try
                            {
                                // Going through SetIcon means ImageChanged subscribers see the
                                // icon from resources.
                                SetIcon(new Bitmap(ResourceFolder + formNode.Attributes["Icon"].Value));
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            //Check if there is a .gif image with .NET type name in the resource folder.
            if (_imageWindow == null)
            {
                // The fallback file name is the full type name plus ".gif" in ResourceFolder. It
                // applies only when neither the configuration nor the form resource supplied an
                // icon.
                try
                {
                    if (System.IO.File.Exists(ResourceFolder + this.GetType().ToString() + ".gif"))
                    {
                        SetIcon(new Bitmap(ResourceFolder + this.GetType().ToString() + ".gif"));
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            Invalidate();
            return true;
        }
        #endregion

        #region Window management
        internal bool _TpuShowWindow(TpuWindowBase tpuWindow, string xml)
        {
            return TpuShowWindow(tpuWindow, xml);
        }

        /// <summary>
        /// Any current child is finished before the checks. Even a rejected or failed request
        /// therefore closes the child that was open.
        /// </summary>
        public bool TpuShowWindow(TpuWindowBase tpuWindow, string xml)
        {
            if (_activeChildWindow != null)
            {
                TpuDoneChildWindow(_activeChildWindow);
            }

            if (tpuWindow == this)
            {
                Log.Msg(Log.Severity.DEBUG_DESCRIPTIVE, this.GetType().ToString() + "::TpuShowWindow(tpuWindow='" + tpuWindow.GetType().ToString() + "'): rejecting to show window. New window == this.");
                return false;
            }

            try
            {
                // The child is recorded before activation, so key routing already reaches it
                // during Initialize and Activate. Failure clears the record again.
                _activeChildWindow = tpuWindow;
                _activeChildWindow.SetSkin(Skin);
                tpuWindow.TpuParentWindow = this;
                try
                {
                    tpuWindow.Font = this.Font;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                if (TpuActivateWindow(tpuWindow, xml) == false)
                {
                    Log.Msg(Log.Severity.DEBUG_FALSE, this.GetType().ToString() + "::TpuShowWindow(...): End (false) - TpuActivateWindow(...) == false");
                    _activeChildWindow = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception here is logged, and the child is not recorded, as when activation
                // fails.
                Log.Exception(ex);
                _activeChildWindow = null;
                return false;
            }

            // An undocked child replaces this window, so this window is deactivated; a docked
            // child leaves it active. A root window stays visible, because the child is placed
            // inside it as a control.
            if (tpuWindow._internalWindow == false)
            {
				Deactivate();
				// The root hosts the child, so it stays shown under it.
				if (_tpuParentWindow == null)
				{
					Visible = true;
				}
            }
			return true;
		}

        public bool TpuShowWindow(TpuWindowBase tpuWindow)
        {
            return TpuShowWindow(tpuWindow, "");
        }

        /// <summary>
        /// Indicator of whether a secondary, undocked window is currently showing
        /// </summary>
        public bool ShowingInternalWindow
        {
            get
            {
                return _showingInternalWindow;
            }
            set
            {
                _showingInternalWindow = value;
            }
        }

        /// <summary>
        /// Indicator of whether the window is shown in internal, docked or external, undocked mode
        /// </summary>
        public bool InternalWindow
        {
            get
            {
                return _internalWindow;
            }
            set
            {
                _internalWindow = value;
            }
        }

		/// <summary>
		/// Marks both sides before showing. TpuDoneChildWindow clears both flags when the child
		/// finishes.
		/// </summary>
		public bool TpuShowWindowAsInternal(TpuWindowBase tpuWindow)
		{
			tpuWindow._internalWindow = true;
            _showingInternalWindow = true;
			return TpuShowWindow(tpuWindow, "");
        }
        
        /// <summary>
        /// Always walks up to the root, which therefore initializes and parents every window in the
        /// chain. The xml string is parsed into its document element. Empty, malformed or null xml
        /// gives a null configuration, with any parse error logged.
        /// </summary>
        internal bool TpuActivateWindow(TpuWindowBase tpuWindow, string xml)
        {
			if (_tpuParentWindow != null)
			{
				return _tpuParentWindow.TpuActivateWindow(tpuWindow, xml);
			}

            XmlNode xmlData = null;
			try
			{
				if (xml.Length > 0)
				{
					XmlDocument pDocument = new XmlDocument();
					pDocument.LoadXml(xml);
					xmlData = pDocument.SelectSingleNode("/*");
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
			if (tpuWindow.Initialize(m_iTpuApplication, xmlData) == false)
			{
				return false;
			}
			// The control parent becomes the root, while TpuParentWindow still points to the
			// opener. For example, a grandchild opened by A is placed inside the root but closes
			// back to A.
			tpuWindow.Parent = this;
			tpuWindow.BringToFront();
			tpuWindow.Activate();
            m_iTpuApplication.ChildWindowChanged(this);
            return true;
        }

		protected virtual void TpuFinishedChildWindow(TpuWindowBase child)
		{

		}

		/// <summary>
		/// The finished window is hidden, deactivated, finalized through TpuDone and detached, in
		/// that order. Only then does this window take the focus back, if the finished window was
		/// its active child.
		/// </summary>
		internal void TpuDoneChildWindow(TpuWindowBase tpuFinishedChildWindow)
		{
			if (tpuFinishedChildWindow == null)
			{
				return;
			}

			tpuFinishedChildWindow.Hide();
			tpuFinishedChildWindow.Deactivate();
			tpuFinishedChildWindow.Done();
			tpuFinishedChildWindow.Parent = null;

			// When a different window finished, the active child stays as it is.
			if (tpuFinishedChildWindow == _activeChildWindow)
			{
				_activeChildWindow = null;
			}
			// With no child left, this window reactivates itself if needed and reports itself to
			// the application. If another child is still active, that child is reported instead.
			if (_activeChildWindow == null)
			{
				// This window was deactivated when the child took over.
				if (!_isActive)
				{
					Activate();
				}
				m_iTpuApplication.ChildWindowChanged(this);
			}
			else
			{
				m_iTpuApplication.ChildWindowChanged(_activeChildWindow);
			}

			try
			{
				// The internal flags are cleared before the TpuFinishedChildWindow hook runs, so
				// the hook sees the window as no longer showing an internal child.
				if (tpuFinishedChildWindow.InternalWindow)
				{
					tpuFinishedChildWindow._internalWindow = false;
					ShowingInternalWindow = false;
				}
				TpuFinishedChildWindow(tpuFinishedChildWindow);
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary>
		/// Returns the deepest window in the active-child chain. For example, root to A to B gives
		/// B, and a window without a child returns itself. The comparisons with this keep a
		/// self-referencing chain from recursing.
		/// </summary>
		public TpuWindowBase TpuGetActiveChildWindow()
		{
			if (_activeChildWindow == null)
			{
				return this;
			}
			else 
			if (_activeChildWindow == this)
			{
				return this;
			}
                
			TpuWindowBase result = _activeChildWindow.TpuGetActiveChildWindow();

			if (result == this)
			{
				return this;
			}

			return result;
        }

        #endregion
        
        #region JobInitialize

        /// <summary>
        /// Queued by Activate. It runs InitializeData on the application's worker thread.
        /// </summary>
        private class JobInitialize : WorkerThread.JobBase
        {
            private TpuWindowBase m_TpuWindow;

            public JobInitialize(TpuWindowBase tpuWindow)
            {
                m_TpuWindow = tpuWindow;
            }

            public override void Main()
            {
                m_TpuWindow.InitializeData();
            }
        }

        #endregion

        #region JobDeinitialize

        /// <summary>
        /// Runs on the worker thread. The "Initializing" message is shown while TpuInitializeData
        /// runs. Its result, or null after an exception, is marshalled back with BeginInvoke, so
        /// TpuInitializeDataFinished runs on the UI thread.
        /// </summary>
        internal void InitializeData()
        {
            object data = null;

            TpuShowMessage(GetResourceString("Initializing"));

            try
            {
                data = TpuInitializeData();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            TpuHideMessage();

            BeginInvoke(new Handler<Object>(InitializeDataFinished), new object[] {data});
	    }

        private void InitializeDataFinished(Object data)
        {
            try
            {
                TpuInitializeDataFinished(data);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Runs off the UI thread; whatever it returns is passed unchanged to
        /// TpuInitializeDataFinished.
        /// </summary>
        protected virtual Object TpuInitializeData()
        {
            return null;
        }

        protected virtual void TpuInitializeDataFinished(Object data)
        {
        }

        /// <summary>
        /// Called from ThreadDeinitializeData, not on the UI thread.
        /// </summary>
        internal void DeinitializeData()
        {
            TpuDeinitializeData();
        }

        protected virtual void TpuDeinitializeData()
        {
        }

        #endregion

        #region Event handler

        public event EventHandler<EventArgs<Image>> ImageChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _iconChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _iconChanged -= value;
            }
        }
        #endregion

        public Image GetImage()
        {
            return _imageWindow;
        }

        /// <summary>
        /// Exceptions thrown by ImageChanged subscribers are logged, so a failing handler does not
        /// abort the icon change.
        /// </summary>
        public void SetIcon(Image image)
        {
            _imageWindow = image;
            if (_iconChanged != null)
            {
                try
                {
                    _iconChanged(this, new EventArgs<Image>(_imageWindow));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

		/// <summary>
		/// Draws into rect the background as OnPaintBackground shows it, the image stretched over
		/// the client area, for a control at offset. E.g. offset (20,30) and the rect (0,0,100,50)
		/// draw the window's background from (20,30) to (120,80). Without a background the area is
		/// cleared with BackColor.
		/// </summary>
		internal virtual void TpuDrawBackground(Graphics graphics, Rectangle rect, Point offset)
		{
			try
			{
				if ((_imageBackground != null) && (_imageArributesBackground != null))
				{
					// The graphics state is saved before clipping and restored afterwards, so the
					// narrowed clip does not affect later drawing by the caller.
					System.Drawing.Drawing2D.GraphicsState state = graphics.Save();
					graphics.SetClip(rect, System.Drawing.Drawing2D.CombineMode.Intersect);
					// The destination rectangle is shifted by the negative offset and keeps the
					// window's client size. The control's own origin therefore lines up with point
					// offset of the stretched image.
					graphics.DrawImage(_imageBackground, new Rectangle(-offset.X, -offset.Y, ClientRectangle.Width, ClientRectangle.Height), 0, 0, _imageBackground.Width, _imageBackground.Height, System.Drawing.GraphicsUnit.Pixel, _imageArributesBackground);
					graphics.Restore(state);
				}
				else
				{
					graphics.Clear(BackColor);
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary>
		/// When a background exists, the image is stretched to the whole client rectangle;
		/// otherwise the default background painting runs.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if ((_imageBackground != null) && (_imageArributesBackground != null))
			{
                e.Graphics.DrawImage(_imageBackground, this.ClientRectangle, 0, 0, _imageBackground.Width, _imageBackground.Height, System.Drawing.GraphicsUnit.Pixel, _imageArributesBackground);
			}
			else
			{
				base.OnPaintBackground(e);
			}
		}
		public bool TpuIsActive
		{
			get
			{
				return _isActive;
			}
		}

		public bool Dismissable
		{
			get
			{
				return _dismissable;
			}
		}

		/// <summary>
		/// TpuFinishWindow sets this back to true whenever the window finishes.
		/// </summary>
		public void SetDismissable(bool dismissable)
		{
			_dismissable = dismissable;
		}

		/// <summary>
		/// Off the UI thread, the call is re-posted with BeginInvoke and returns at once. On the UI
		/// thread, the value is also stored as the state that a closing popup restores.
		/// </summary>
		public void EnableView(bool enable)
		{
			if (InvokeRequired == true)
			{
				BeginInvoke(new Handler<bool>(EnableView), new object[] { enable });
			}
			else
			{
				EnableView(enable, true);
			}
		}

        private void EnableView(bool enable, bool updatePopupState)
        {
            EnableView(enable, updatePopupState, null);
		}

		/// <summary>
		/// With a dictionary, each child gets its saved state back. A child missing from it throws,
		/// and the remaining children are skipped; this is logged. A window without a menu still
		/// has its children set.
		/// </summary>
		private void EnableView(bool enable, bool updatePopupState, Dictionary<Control, bool> controls)
		{
			try
			{
                // TpuShowPopup passes false here, so disabling the view for a popup keeps the
                // state saved before the popup.
                if (updatePopupState)
                {
                    _enabledBeforePopup = enable;
                }

				Enabled = enable;

                if (Menu != null)
                {
                    Menu.Enabled = enable;
                }

				foreach (Control control in Controls)
				{
					if (controls != null)
					{
						control.Enabled = controls[control];
					}
					else
					{
						control.Enabled = enable;
					}
					control.Invalidate();
				}
            }
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		#region Overridables

		/// <summary>
		/// The default is true. An override returning false makes TpuInitialize fail, so the window
		/// is never activated.
		/// </summary>
		public virtual bool Valid
		{
			get
			{
				return true;
			}
		}

        #endregion Overridables

        #region Accessibility

        /// <summary>
        /// Raised only when the combined state changes, not on every handler notification.
        /// </summary>
        private event EventHandler<TpuWindowBase, AccessibilityState> _accessibilityChanged;
        public event EventHandler<TpuWindowBase, AccessibilityState> AccessibilityChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _accessibilityChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _accessibilityChanged -= value;
            }
        }

        /// <summary>
        /// Gets the accessibility state of this object, as reported by the first
        /// attached ITpuAccessibility object that does not grant access.
        /// </summary>
        /// <value>The current accessibility state.</value>
        public AccessibilityState Accessible
        {
            get
            {
                // Handlers are checked in the order they were added. For example, states [Access,
                // BlockedByUAS, Blocked] give BlockedByUAS, and an empty list gives Access.
                foreach (ITpuAccessibility tpuAccessiblity in _tpuAccessibility)
                {
                    if (tpuAccessiblity.Accessible != AccessibilityState.Access)
                        return tpuAccessiblity.Accessible;

                }

                return AccessibilityState.Access;
            }

            // The setter writes only the cached state used for change detection; the getter always
            // recomputes from the handlers.
            [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            protected set
            {
                _accessible = value;
            }
        }

        public String RestrictionText
        {
            get
            {
                // Returns the first non-empty text in add order, or String.Empty when none has
                // one.
                foreach (ITpuAccessibility tpuAccessiblity in _tpuAccessibility)
                {
                    if ( tpuAccessiblity.RestrictionText.Length > 0 )
                        return tpuAccessiblity.RestrictionText;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// The cache is refreshed without raising AccessibilityChanged. A handler added twice is
        /// listed and subscribed twice, and each Remove call undoes one occurrence.
        /// </summary>
        public void AddAccessibilityHandler(ITpuAccessibility iTpuAccessibility)
        {
            _tpuAccessibility.Add(iTpuAccessibility);
            iTpuAccessibility.AccessibilityChanged += iTpuAccessablility_AccessibilityChanged;
            _accessible = Accessible;
        }

        public void RemoveAccessibilityHandler(ITpuAccessibility iTpuAccessibility)
        {
            if (!_tpuAccessibility.Contains(iTpuAccessibility))
                return;

            _tpuAccessibility.Remove(iTpuAccessibility);
            iTpuAccessibility.AccessibilityChanged -= iTpuAccessablility_AccessibilityChanged;
        }

        /// <summary>
        /// Compares against the cached state, so a change hidden by an earlier blocking handler
        /// raises nothing. For example, with [Blocked, X], X switching from Access to BlockedByUAS
        /// leaves the result at Blocked.
        /// </summary>
        private void iTpuAccessablility_AccessibilityChanged(ITpuAccessibility sender)
        {
            AccessibilityState currentState = Accessible;
            if (currentState != _accessible)
            {
                if (_accessibilityChanged != null)
                {
                    _accessibilityChanged(this, currentState);
                }
            }
            _accessible = currentState;
        }

        #endregion

        /// <summary>
        /// Off the UI thread, the call is re-posted and returns at once. Any open popup is finished
        /// first without cancelling, so its TpuPopupFinished runs. A null popup therefore just
        /// closes the current one.
        /// </summary>
        public override void TpuShowPopup(TpuPopupBase tpuPopup, TpuPopupLocation location)
        {
            try
            {
                if (InvokeRequired == true)
                {
                    BeginInvoke(new Handler<TpuPopupBase, TpuPopupLocation>(TpuShowPopup), new object[] { tpuPopup, location });
                    return;
                }

                TpuFinishPopup(false);

                if (tpuPopup == null)
                {
                    return;
                }
                // Reading Handle creates the popup's handle before Initialize runs.
                IntPtr hWnd = tpuPopup.Handle;
                if (tpuPopup.Initialize(m_iTpuApplication, null) == false)
                {
                    return;
                }

                m_wndActivePopupWindow = tpuPopup;
                _enabledBeforePopup = Enabled;
                // The snapshot is taken before the popup is added to Controls. TpuFinishPopup
                // removes the popup before restoring, so every remaining control has an entry in
                // the dictionary.
                _controlsEnabledBeforePopup = new Dictionary<Control, bool>();

                foreach (Control control in Controls)
                {
                    _controlsEnabledBeforePopup.Add(control, control.Enabled);
                }

                tpuPopup.SetSkin(Skin);
                tpuPopup.ClearPopupParent();
                // All child controls are disabled. The window itself is then re-enabled, so the
                // popup added afterwards can receive input.
                EnableView(false, false);

                Enabled = true;

                switch (location)
                {
                    case TpuPopupLocation.Bottom:
                        tpuPopup.Left = 0;
                        tpuPopup.Top = Height - tpuPopup.Height;
                        break;
                    default:
                        // Halving with a shift centres the popup. For example, Width 640 with a
                        // popup 300 wide gives Left 170, and Height 480 with a popup 200 high
                        // gives Top 140.
                        tpuPopup.Left = (Width - tpuPopup.Width) >> 1;
                        tpuPopup.Top = (Height - tpuPopup.Height) >> 1;
                        break;
                }
                tpuPopup.Font = Font;

                Controls.Add(tpuPopup);
                tpuPopup.BringToFront();
                tpuPopup.Activate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// The field is cleared before any hook runs, so TpuPopupFinished overrides and nested
        /// calls see no active popup. With cancel true, the popup is removed and states are
        /// restored, but it gets no Deactivate and no TpuPopupFinished.
        /// </summary>
        internal void TpuFinishPopup(bool cancel)
        {
            if (m_wndActivePopupWindow == null)
            {
                Log.Msg(Log.Severity.DEBUG_WARNING, this.GetType().ToString() + "::TpuFinishPopup(...): < No active popup");
                return;
            }

            TpuPopupBase wndPendingPopupWindow = m_wndActivePopupWindow;

            m_wndActivePopupWindow = null;

            if (Menu != null)
            {
                Menu.Enabled = Enabled;
            }

            m_bFilterNextKeyEvents = true;
            Controls.Remove(wndPendingPopupWindow);

            EnableView(_enabledBeforePopup, false, _controlsEnabledBeforePopup);
            _controlsEnabledBeforePopup = null;

            if (cancel == false)
            {
                try
                {
                    wndPendingPopupWindow.Deactivate();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                try
                {
                    TpuPopupFinished(wndPendingPopupWindow);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>
        /// When called from TpuFinishPopup, the popup field is already null, so only the base
        /// handler runs.
        /// </summary>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
			base.TpuPopupFinished (tpuPopup);

			if (m_wndActivePopupWindow == null)
			{
				return;
			}
            m_wndActivePopupWindow.Deactivate();
        }

        protected void TpuCancelPopup()
        {
            TpuFinishPopup(true);
        }

        /// <summary>
        /// Uses the same "Initializing" message that InitializeData shows.
        /// </summary>
        protected void SetBusy(Boolean busy)
        {
            if (busy)
                TpuShowMessage(GetResourceString("Initializing"));
            else
                TpuHideMessage();
        }
        #region Private data

		/// <summary>
		/// Set by TpuActivate and cleared by TpuDeactivate. TpuDoneChildWindow reads it to decide
		/// whether to reactivate.
		/// </summary>
		protected bool _isActive;
        protected bool _dismissable;


		/// <summary>
		/// Null, or this window, means the window itself receives keys; see the routing in
		/// TpuKeyDown.
		/// </summary>
		protected TpuWindowBase _activeChildWindow;
		/// <summary>
		/// Holds a value only while a popup is shown; it maps each child control to its Enabled
		/// state from before the popup.
		/// </summary>
		private Dictionary<Control, bool> _controlsEnabledBeforePopup;
		private bool _enabledBeforePopup;

        /// <summary>
        /// Last combined accessibility state, used to detect changes.
        /// </summary>
        private AccessibilityState _accessible;
        /// <summary>
        /// Order matters: Accessible and RestrictionText report the first matching handler.
        /// </summary>
        private List<ITpuAccessibility> _tpuAccessibility;

        #endregion Private data

    }
}
