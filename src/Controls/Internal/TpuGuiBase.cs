using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.TPU.Skin;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Threading;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Internal
{
    using PaintResources = DRAVEVIO.Robotics.Paint.Resources.Resources;

    /// <summary>
    /// This class is the base for the form.
    /// </summary>
    public abstract class TpuGuiBase : System.Windows.Forms.UserControl
    {
        #region Local fields, set when creating the form instance
        /// <summary>
        /// This is the reference to the TPU application.
        /// </summary>
        protected ITpuApplication m_iTpuApplication;
        /// <summary>
        /// This is the XML configation contained in the primaty XML-file for the BTL. This is never used in the Set-drop-down window.
        /// </summary>
        private XmlNode m_xmlConfiguration;
        /// <summary>
        /// This is the index for the control that currently has the focus.
        /// </summary>
        private int m_nFocusIndex;
        /// <summary>
        /// This field is set to false when created and set to true when TpuInitialize is called.
        /// </summary>
        private bool m_bTpuInitialized;
        #endregion
        #region Local fields specific for the Set-drop-down window when working on the Windows
        /// <summary>
        /// This field can be set to true in the OnTpuKeyDown and OnTpuKeyUp methods in order to filter the next KeyDown/KeyUp event.
        /// </summary>
        protected internal bool m_bFilterNextKeyEvents;
        #endregion
        /// <summary>
        /// This is the skin for the form.
        /// </summary>
		private Skin.Skin m_Skin;
        /// <summary>
        /// This object contains a reference to the current language 
        /// </summary>
        private Language m_CurrentLanguage;
        /// <summary>
        /// This object contains a reference to the resources.
        /// </summary>
        private volatile PaintResources m_Resources;
        /// <summary>
        /// This is the instance of the active popup window.
        /// </summary>
        internal TpuPopupBase m_wndActivePopupWindow;
        /// <summary>
        /// This event is called when a pop up window has finished.
        /// </summary>
        internal event EventHandler<TpuPopupBaseEventArgs> OnPopupFinished;

        /// <summary>
        /// This method is called from the popup window when the user has accepted his changes.
        /// </summary>
        /// <param name="tpuPopup">This is the popup window. This parameter is used to get some information back.</param>
        /// <param name="location">This sets the popup window location.</param>
        public abstract void TpuShowPopup(TpuPopupBase tpuPopup, TpuPopupLocation location);

        /// <summary>
        /// This is the XML configation contained in the primaty XML-file for the BTL. This is never used in the Set-drop-down window.
        /// </summary>
        protected XmlNode XmlConfiguration
        {
            get { return m_xmlConfiguration; }
        }
        /// <summary>
        /// Returns the active control. The active control is the one that currently has the focus. This will return null if now
        /// control has the focus.
        /// </summary>
        protected TpuControlBase ActiveControl
        {
            get
            {
                try
                {
                    // -1 means no control holds the focus; it is set by the constructor and by
                    // TpuFocusFirst before it searches.
                    if (m_nFocusIndex == -1)
                    {
                        return null;
                    }
                    Control ctrl = null;
                    // The focus index is a TabIndex, not a position in Controls, so the control is
                    // found by matching TabIndex. If two controls share a TabIndex, the first one
                    // in Controls wins.
                    foreach (Control c in Controls)
                    {
                        if (c.TabIndex == m_nFocusIndex)
                        {
                            ctrl = c;
                            break;
                        }
                    }
                    if (ctrl == null)
                    {
                        return null;
                    }
                    // A control with the focused TabIndex that is not a TpuControlBase counts as
                    // no active control, so key events are not passed to it.
                    if (!(ctrl is TpuControlBase))
                    {
                        return null;
                    }
                    return (TpuControlBase)ctrl;
                }
                catch (Exception ex)
                {
                    // Failures are logged and treated as no active control, so key handling goes
                    // on without the focused control.
                    Log.Exception(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// This method focuses the control whose tab index equals the specified tab index. This method will focus the specified
        /// control if it can be focused.
        /// </summary>
        /// <param name="tabIndex">This specifies the tab index whose control shall be focused</param>
        /// <returns>Returns true if the focus changed</returns>
        protected bool TpuFocusControl(int tabIndex)
        {
            if (Controls == null)
            {
                return false;
            }

            TpuControlBase ctrlSel = null;
            TpuControlBase ctrlFoc = null;
            int i;

            // The outer loop walks candidate tab indices upward from tabIndex. The inner loop also
            // looks for the currently focused control so it can be unfocused later.
            for (i = tabIndex; i < Controls.Count; i++)
            {
                // The loop stops early only when both the target and the current control are
                // found. If the current index is never met, the scan runs to Controls.Count.
                if ((ctrlSel != null) && (ctrlFoc != null))
                {
                    break;
                }
                foreach (Control c in Controls)
                {
                    // Once a target is chosen, later matches fall into the else branch, so the
                    // first focusable control at or after tabIndex is kept.
                    if ((ctrlSel == null) && 
                        (c.TabIndex == i))
                    {
                        if (c is TpuControlBase)
                        {
                            // Unlike TpuFocusNext and TpuFocusPrevious, this search does not check
                            // Enabled.
                            if (((TpuControlBase)c).TpuCanFocus)
                            {
                                ctrlSel = ((TpuControlBase)c);
                            }
                        }
                    }
                    else if (c.TabIndex == m_nFocusIndex)
                    {
                        if (c is TpuControlBase)
                        {
                            ctrlFoc = ((TpuControlBase)c);
                        }
                    }
                }
            }
            // The old control is unfocused only when a new one was found, so a failed search
            // leaves the focus where it was.
            if (ctrlFoc != null)
            {
                if (ctrlSel != null)
                {
                    ctrlFoc.SetTpuFocused(false); // No more focused
                }
            }
            if (ctrlSel != null)
            {
                ctrlSel.SetTpuFocused(true);
                // The index is taken from the chosen control, which can be higher than tabIndex
                // when that index was not focusable. Example: tabIndex 3 is not focusable and 5
                // is, so the focus index becomes 5.
                m_nFocusIndex = ctrlSel.TabIndex; // Now focused
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method focuses the first control in the form.
        /// </summary>
        protected void TpuFocusFirst()
        {
            int i = 0;
            int nCount = 0;

            // The index is reset first, so that if nothing is focusable the form ends with no
            // focus.
            m_nFocusIndex = -1;
            TpuControlBase ctrlSelected = null;
            if (Controls == null)
            {
                return;
            }
            // The outer loop runs Controls.Count times over the same inner loop, so nCount counts
            // each focusable control Count times. The nCount == 1 test below can only hold when
            // the form has exactly one control and it is focusable.
            for (i = 0; i < Controls.Count; i++)
            {
                foreach (Control c in Controls)
                {
                    if ((c is TpuControlBase) &&
                        (((TpuControlBase)c).TpuCanFocus))
                    {
                        ((TpuControlBase)c).SetTpuFocused(false);
                        nCount++;
                        // This keeps the focusable control with the lowest TabIndex. On equal
                        // TabIndex the earlier one in Controls is kept.
                        if ((ctrlSelected == null) ||
                            (ctrlSelected.TabIndex > c.TabIndex))
                        {
                                ctrlSelected = ((TpuControlBase)c);
                            m_nFocusIndex = c.TabIndex;
                        }
                    }
                }
            }
            // If nothing is focusable, nCount is 0, so the short-circuit stops before
            // ctrlSelected, which is null, is read.
            if ((nCount == 1)
                && (ctrlSelected.TpuFocusLockable)
                )
            {
                // With a single focusable control there is nowhere to move the focus, so focus
                // lock is turned off for it.
                ctrlSelected.SetTpuFocusLockEnabled(false);
            }
            if (ctrlSelected != null)
            {
                ctrlSelected.SetTpuFocused(true);
            }
        }

        /// <summary>
        /// This method focuses the next control in the form.
        /// </summary>
        /// <returns>Returns true if the focus shall be changed</returns>
        protected bool TpuFocusNext()
        {
            if (Controls == null)
            {
                return false;
            }
            // An index at or past Controls.Count cannot be followed by a higher TabIndex within
            // the range scanned here.
            if (m_nFocusIndex >= Controls.Count)
            {
                return false;
            }
            if (m_nFocusIndex < 0)
            {
                // With no current focus, Down starts at the first focusable control rather than at
                // index 0.
                TpuFocusFirst();
                return true;
            }
            TpuControlBase ctrlSelected = null;
            TpuControlBase ctrlFocused = null;
            // The scan only covers TabIndex values up to Controls.Count - 1. Controls whose
            // TabIndex is at or above the count are never reached. There is no wrap-around: at the
            // last control this returns false.
            for (int i = m_nFocusIndex + 1; i < Controls.Count; i++)
            {
                if ((ctrlSelected != null) && (ctrlFocused != null))
                {
                    break;
                }
                foreach (Control c in Controls)
                {
                    if ((ctrlSelected == null) &&
                        (c.TabIndex == i))
                    {
                        if (c is TpuControlBase)
                        {
                            // Disabled controls are skipped as targets, so navigation steps past
                            // them to the next enabled one.
                            if (((TpuControlBase)c).TpuCanFocus &&
                                ((TpuControlBase)c).Enabled)
                            {
                                ctrlSelected = ((TpuControlBase)c);
                            }
                        }
                    }
                    else if (c.TabIndex == m_nFocusIndex)
                    {
                        if (c is TpuControlBase)
                        {
                            TpuControlBase ctrl = c as TpuControlBase;
                            // A disabled current control is tracked too, so it loses its focused
                            // state when the focus moves away.
                            if (ctrl != null)
                            {
                                ctrlFocused = ctrl;
                            }
                        }
                    }
                }
            }
            if (ctrlFocused != null)
            {
                if (ctrlSelected != null)
                {
                    ctrlFocused.SetTpuFocused(false);
                }
            }
            if (ctrlSelected != null)
            {
                ctrlSelected.SetTpuFocused(true);
                m_nFocusIndex = ctrlSelected.TabIndex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method focuses the previous control in the form.
        /// </summary>
        /// <returns>Returns true if the focus shall be changed</returns>
        protected bool TpuFocusPrevious()
        {
            // Index 0 or -1 means there is nothing before the current focus, so Up does nothing.
            // This also makes the -1 branch below unreachable.
            if (m_nFocusIndex < 1)
            {
                return false;
            }
            if (m_nFocusIndex < 0)
            {
                TpuFocusFirst();
                return true;
            }
            TpuControlBase ctrlSelected = null;
            TpuControlBase ctrlFocused = null;
            // The scan goes down to TabIndex 0 and returns false at the first control. There is no
            // wrap-around.
            for (int i = m_nFocusIndex - 1; i >= 0; i--)
            {
                if ((ctrlSelected != null) && (ctrlFocused != null))
                {
                    break;
                }
                foreach (Control c in Controls)
                {
                    if ((ctrlSelected == null) &&
                        (c.TabIndex == i))
                    {
                        if (c is TpuControlBase)
                        {
                            if (((TpuControlBase)c).TpuCanFocus &&
                                ((TpuControlBase)c).Enabled)
                            {
                                ctrlSelected = ((TpuControlBase)c);
                            }
                        }
                    }
                    else if (c.TabIndex == m_nFocusIndex)
                    {
                        if (c is TpuControlBase)
                        {
                            TpuControlBase ctrl = c as TpuControlBase;
                            if (ctrl != null)
                            {
                                ctrlFocused = ctrl;
                            }
                        }
                    }
                }
            }
            if (ctrlFocused != null)
            {
                if (ctrlSelected != null)
                {
                    ctrlFocused.SetTpuFocused(false);
                }
            }
            if (ctrlSelected != null)
            {
                ctrlSelected.SetTpuFocused(true);
                m_nFocusIndex = ctrlSelected.TabIndex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method focuses the specified control if it can be focused.
        /// </summary>
        /// <param name="tpuControl">This is the control that shall be focused</param>
        /// <returns>Returns true if the focus is set</returns>
        public bool TpuFocusControl(TpuControlBase tpuControl)
        {
            // The check ignores Enabled and TabIndex, so a disabled control can be focused through
            // this method.
            if (!tpuControl.TpuCanFocus)
            {
                return false;
            }
            // Every child is unfocused before the target is focused, so at most one control shows
            // focus even if the index was out of sync.
            foreach (Control ctrl in Controls)
            {
                if (ctrl is TpuControlBase)
                {
                    (ctrl as TpuControlBase).SetTpuFocused(false);
                }
            }
            // The target is assumed to be a child of this form. Otherwise ActiveControl would
            // resolve its TabIndex to some other child.
            m_nFocusIndex = tpuControl.TabIndex;
            tpuControl.SetTpuFocused(true);
            return true;
        }

        /// <summary>
        /// This method is called whenever the TPU GUI is shown in the view.
        /// </summary>
        internal virtual void Activate()
        {
            // The form is made visible before resources are reloaded and TpuActivate runs, so
            // subclasses work on a shown control.
            Visible = true;
            // Get resources
            try
            {
                // Texts are reloaded only if the language changed while the form was hidden.
                // Resource_OnLoaded returns early when the language is unchanged.
                Resource_OnLoaded();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            // Call the overloaded Activate method
            try
            {
                TpuActivate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method is called whenever the TPU GUI is hidden in the view.
        /// </summary>
        internal virtual void Deactivate()
        {
            Visible = false;
            // Call the overloaded Deactivate method
            try
            {
                TpuDeactivate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method is called whenever the user interface is activated and shown.
        /// </summary>
        protected virtual void TpuActivate()
        {
            // If only one control is focusable then lock that control
            int nCountFocusable = 0;
            foreach (Control c in Controls)
            {
                if ((c is TpuControlBase) &&
                    (((TpuControlBase)c).TpuCanFocus))
                {
                    nCountFocusable++;
                }
            }
            // Focus lock is enabled on every lockable control only when there are two or more
            // focusable controls.
            if (nCountFocusable > 1)
            {
                foreach (Control c in Controls)
                {
                    if ((c is TpuControlBase) &&
                        (((TpuControlBase)c).TpuCanFocus))
                    {
                        if ((((TpuControlBase)c).TpuFocusLockable))
                        {
                            ((TpuControlBase)c).SetTpuFocusLockEnabled(true);
                        }
                    }
                }
            }
            else if (nCountFocusable == 1)
            {
                foreach (Control c in Controls)
                {
                    if ((c is TpuControlBase) &&
                        ((TpuControlBase)c).TpuCanFocus)
                    {
                        if ((((TpuControlBase)c).TpuFocusLockable))
                        {
                            ((TpuControlBase)c).SetTpuFocusLockEnabled(false);
                        }
                        // With a single focusable control, lock is turned off only on that
                        // control, and the loop stops after it.
                        break;
                    }
                }
            }
            // Focus the first control
            if (m_nFocusIndex == -1)
            {
                TpuFocusFirst();
            }
        }

        /// <summary>
        /// This method is called whenever the user interface is deactivated and hidden.
        /// </summary>
        protected virtual void TpuDeactivate()
        {
        }

        /// <summary>
        /// This method is called when the form is created. This method must initialize all the form.
        /// </summary>
        /// <param name="iTpuApplication">This is the TPU-application reference</param>
        /// <param name="xmlConfiguration">This is both form specific and TPU-BTL specific XML-configuration</param>
        /// <returns>Returns true if the form shall be created, false if the TPU-BTL creation shall terminate</returns>
        internal virtual bool Initialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
        {
            // Repeated calls return true without doing anything. The flag is set before the null
            // check, so a call that fails on a null application cannot be retried.
            if (m_bTpuInitialized)
            {
                return true;
            }
            m_bTpuInitialized = true;
            m_iTpuApplication = iTpuApplication;
            if (iTpuApplication == null)
            {
                Log.Msg(Log.Severity.DEBUG, GetType().ToString() + "::Initialize(...): End (false) no TpuApplication");
                return false;
            }
            m_xmlConfiguration = xmlConfiguration;
            try
            {
                // If loading resources throws, the exception is logged and initialization goes on.
                // The Resources property then tries to load them again through ResourceManager
                // when first used.
                m_Resources = m_iTpuApplication.LoadResources(this);
                if (m_Resources == null)
                {
                    Log.Msg(Log.Severity.DEBUG, GetType().ToString() + "::Initialize(...): End (false) - no resources");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            // Create my Tpu GUI
            try
            {
                // A false from TpuInitialize stops creation. If it throws, the exception is logged
                // and creation stops too.
                if (!TpuInitialize(iTpuApplication, xmlConfiguration))
                {
                    Log.Msg(Log.Severity.WARNING, GetType().ToString() + "::Initialize(...): End (false) - TpuInitialize false");
                    return false;
                }
                // Texts are loaded only after the subclass has built its controls in
                // TpuInitialize, so LoadResources can fill them.
                Resource_OnLoaded();
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return false;
        }

        /// <summary>
        /// This method will load the application resource object
        /// </summary>
        protected void Resource_OnLoaded()
        {
            try
            {
                // Texts are reloaded only when the language object differs from the one used last.
                // The comparison goes by Language.Equals.
                if (m_CurrentLanguage != null && m_CurrentLanguage.Equals(this.Resources.Language))
                {
                    return;
                }
                // The language is stored before LoadResources runs, so a LoadResources that throws
                // is not retried for the same language.
                m_CurrentLanguage = this.Resources.Language;
                LoadResources();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method will setup the form.
        /// </summary>
        /// <param name="iTpuApplication">This is the TPU application</param>
        /// <param name="xmlConfiguration">This is the TPU modified XML-configuration</param>
        /// <returns>Returns true if the creation shall continue, false if it shall stop</returns>
        protected virtual bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
        {
            return true;
        }

        /// <summary>
        /// This method will be called when a language has changed. The form shall in this change all the texts in all the controls.
        /// </summary>
        /// <returns>Returns true if the window is completed, otherwise false</returns>
        public virtual bool LoadResources()
        {
            return true;
        }

        /// <summary>
        /// This method will be called when a user presses a key on the keyboard.
        /// </summary>
        /// <param name="keyCode">This is the used key</param>
        /// <returns>Returns true if the system shall consider the key as consumed, false otherwise</returns>
        internal virtual bool TpuKeyChar(TpuKeyEventArgs keyCode)
        {
            // This is set by a key-down that moved the focus, so the char event of the same press
            // does not reach the newly focused control.
            if (m_bFilterNextKeyEvents)
            {
                return true;
            }
            return OnTpuKeyChar(keyCode);
        }

        /// <summary>
        /// This method will be called when a user presses a key on the keyboard.
        /// </summary>
        /// <param name="keyCode">This is the used key</param>
        /// <returns>Returns true if the system shall consider the key as consumed, false otherwise</returns>
        internal virtual bool TpuKeyDown(TpuKeyEventArgs keyCode)
        {
            // Each new key-down clears the filter, so it covers only the char and up events of one
            // press.
            m_bFilterNextKeyEvents = false;
            return OnTpuKeyDown(keyCode);
        }

        /// <summary>
        /// This method will be called when a user presses a key on the keyboard.
        /// </summary>
        /// <param name="keyCode">This is the used key</param>
        /// <returns>Returns true if the system shall consider the key as consumed, false otherwise</returns>
        internal virtual bool TpuKeyUp(TpuKeyEventArgs keyCode)
        {
            // The flag is not cleared here, so key-char events also stay filtered until the next
            // key-down.
            if (m_bFilterNextKeyEvents)
            {
                return true;
            }
            return OnTpuKeyUp(keyCode);
        }

        /// <summary>
		/// This method is called when the user presses a key, but this event is redirected to the active popup window, if it exists.
		/// Otherwise, the event is redirected to the active control. 
		/// The actions executed in this method are:
		/// The event is passed to the popup window if there is one,
		/// Otherwise, if there is an active control, the event is passed to it.
		/// The "key character" event (OnTpuKeyChar) is the second event in the keyboard application event queue: it is preceded by 
		/// the "key down" event (OnTpuKeyDown, default) and followed by the "key up" event (OnTpuKeyUp). All events pass through
		/// this event queue. Note that the "key down" event delivers precisely the current state of each keyboard key when it is
		/// pressed, while the "key character" event delivers this state taking into account the state of the modifier keys
		/// (Ctrl, Alt, and Shift).
        /// </summary>
        /// <param name="tpuKey">This is the key that caused this message</param>
        /// <returns>Returns true if no further processing is required, false otherwise</returns>
        protected virtual bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
        {
            try
            {
                if (m_wndActivePopupWindow != null)
                {
                    // While a popup is open it takes all keys, and neither the form nor its
                    // controls see them.
                    return m_wndActivePopupWindow.TpuKeyChar(tpuKey);
                }
                TpuControlBase ctrl = ActiveControl;
                if (ctrl == null)
                {
                    return false;
                }
                return ctrl.OnTpuKeyChar(tpuKey);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// This method is called when the user presses a key, but this event is redirected to the active popup window, if it exists.
        /// Otherwise, the event is redirected to the active control. 
        /// The actions executed in this method are:
		/// The event is passed to the popup window if there is one;
		/// Otherwise, if there is an active control, the event is passed to it, then, if the event is yet not marked as "handled",
		/// the control is tested to determine whether it has focus and activation lock, and in this case the arrow keys are interpreted 
		/// to move the active (current) control and a new control is selected. The selected control can differ from the current 
		/// only if it is enabled and since a current control may or may not have a predefined neighbour in the direction of the pressed
		/// arrow key; all other cases, the search logic for a new control for focus navigation using the arrow keys will skip
		/// non-focusable and disabled controls and has the wrap-around property.
		/// The "key down" event (OnTpuKeyDown) is the first event in the keyboard application event queue. It is followed by the 
		/// "key character" event (OnTpuKeyChar), which delivers the state of the modifier keys (Ctrl, Alt, and Shift), and the 
		/// "key up" event (OnTpuKeyUp). All events pass through this event queue. Note that the "key down" event delivers precisely the 
		/// current state of each keyboard key when it is pressed, while the "key character" event delivers this state taking into account 
		/// the state of the modifier keys (Ctrl, Alt, and Shift).
        /// </summary>
        /// <param name="tpuKey">This is the key that caused this message</param>
        /// <returns>Returns true if no further processing is required, false otherwise</returns>
        protected virtual bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            try
            {
                if (m_wndActivePopupWindow != null)
                {
                    return m_wndActivePopupWindow.TpuKeyDown(tpuKey);
                }
                TpuControlBase ctrl = ActiveControl;
                if (ctrl == null)
                {
                    return false;
                }
                // The control gets the key first. Arrow keys move the focus only if the control
                // did not consume them.
                if (ctrl.OnTpuKeyDown(tpuKey))
                {
                    return true;
                }
                // A focus-locked control keeps the arrow keys. ctrl was null-checked above, so
                // only the lock test matters here.
                if ((ctrl == null) || (!ctrl.TpuFocusLocked))
                {
                    switch (tpuKey.KeyData)
                    {
                        case enumKeys.Up:
                            // A negative neighbour index means no fixed neighbour. Up and Down
                            // then fall back to TabIndex order, while Left and Right do nothing.
                            if (ctrl.TpuNavigateUp >= 0)
                            {
                                TpuFocusControl(ctrl.TpuNavigateUp);
                            }
                            else
                            {
                                TpuFocusPrevious();
                            }
                            // Up and Down are always consumed, even when the focus did not move.
                            m_bFilterNextKeyEvents = true;
                            return true;
                        case enumKeys.Down:
                            if (ctrl.TpuNavigateDown >= 0)
                            {
                                TpuFocusControl(ctrl.TpuNavigateDown);
                            }
                            else
                            {
                                TpuFocusNext();
                            }
                            m_bFilterNextKeyEvents = true;
                            return true;
                        case enumKeys.Left:
                            if (ctrl.TpuNavigateLeft >= 0)
                            {
                                TpuFocusControl(ctrl.TpuNavigateLeft);
                                m_bFilterNextKeyEvents = true;
                                return true;
                            }
                            // With no Left or Right neighbour the key is not consumed and goes on
                            // to the caller.
                            break;
                        case enumKeys.Right:
                            if (ctrl.TpuNavigateRight >= 0)
                            {
                                TpuFocusControl(ctrl.TpuNavigateRight);
                                m_bFilterNextKeyEvents = true;
                                return true;
                            }
                            break;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// This method is called when the user presses a key, but this event is redirected to the active popup window, if it exists.
        /// Otherwise, the event is redirected to the active control. 
        /// The actions executed in this method are:
		/// The event is passed to the popup window if there is one;
		/// Otherwise, if there is an active control, the event is passed to it.
		/// The "key up" event (OnTpuKeyUp) is the third event in the keyboard application event queue, that is, it is the last 
		/// event met before the event queue becomes empty. It is preceded by the "key down" event (OnTpuKeyDown, default) and 
		/// the "key character" event (OnTpuKeyChar). All events pass through this event queue. Note that the "key down" event 
		/// delivers precisely the current state of each keyboard key when it is pressed, while the "key character" event delivers 
		/// this state taking into account the state of the modifier keys (Ctrl, Alt, and Shift).
        /// </summary>
        /// <param name="tpuKey">This is the key that caused this message</param>
        /// <returns>Returns true if no further processing is required, false otherwise</returns>
        protected virtual bool OnTpuKeyUp(TpuKeyEventArgs tpuKey)
        {
            try
            {
                if (m_wndActivePopupWindow != null)
                {
                    return m_wndActivePopupWindow.TpuKeyUp(tpuKey);
                }
                TpuControlBase ctrl = ActiveControl;
                if (ctrl == null)
                {
                    return false;
                }
                return ctrl.OnTpuKeyUp(tpuKey);
            }
            catch
            {
                // Unlike the other key handlers, exceptions here are swallowed without logging.
                return false;
            }
        }

		/// <summary>
		/// Returns the TPU physical key which is currently pressed 
		/// </summary>
		/// <param name="tpuKey">TPU physical key pressed</param>
		/// <returns>Returns true if the given key is pressed otherwise false</returns>
		public bool TpuKeyPressed(enumKeys tpuKey)
		{
			if (m_iTpuApplication == null)
			{
				return false;
			}
			return m_iTpuApplication.TpuKeyPressed(tpuKey);
		}

        /// <summary>
        /// This is the TPU skin to be used with this user control.
        /// </summary>
        public Skin.Skin Skin
        {
            get { return m_Skin; }
        }

        /// <summary>
        /// This method must set the skin and set a state to visualize the new skin
        /// </summary>
        /// <param name="skin">This is the TPU skin</param>
		internal virtual void SetSkin(Skin.Skin skin)
        {
            // Reading Handle forces the window handle to be created, which InvokeRequired and
            // Invoke need. Without a handle, InvokeRequired returns false even on another thread.
            IntPtr h = Handle;
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the skin is applied before SetSkin returns to the
                // caller.
                Invoke(new Handler<Skin.Skin>(SetSkin), new object[] { skin });
                return;
            }
            m_Skin = skin;
            try
            {
                // Only direct children that are TpuControlBase get the skin. Other controls and
                // deeper nested ones are not touched.
                foreach (Control ctrl in Controls)
                {
                    if (ctrl is TpuControlBase)
                    {
                        (ctrl as TpuControlBase).SetSkin(m_Skin);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal TpuGuiBase()
            : base()
        {
            // Set the popup indicator
            m_wndActivePopupWindow = null;
            // Set the user press key indicator
            m_bFilterNextKeyEvents = false;
            // Language
            m_CurrentLanguage = null;
            // Set the flags for initializing
            m_bTpuInitialized = false;
            // Focus control
            m_nFocusIndex = -1; // No control is focused yet
            // Skin
            m_Skin = null;
            // Default font is Tahoma 10
            base.Font = new Font("Tahoma", 10, FontStyle.Regular);
        }

        /// <summary>
        /// This method will load the application level resource object
        /// </summary>
        protected PaintResources Resources
        {
            get
            {
                // The resources are loaded lazily if Initialize did not set them. The field is
                // volatile so the value is seen across threads, but two threads can both load.
                if (m_Resources == null)
                {
                    m_Resources = ResourceManager.Instance.LoadResources(this);
                }
                return m_Resources;
            }
        }
        /// <summary>
        /// Returns the string that corresponds to the id, as GetString(id, type) does: an empty string
        /// when the id is not found or the type's assembly has no resources.
        /// </summary>
        /// <param name="id">The I d to be retrieved</param>
        /// <param name="type">The resource type associated to the id</param>
        /// <returns>Returns the string that corresponds to the id</returns>
        public string GetString(Type type, string id)
        {
            return GetString(id, type);
        }
        /// <summary>
        /// This method will retrieve a resource string
        /// </summary>
        /// <param name="id">The resource ID to retrieve</param>
        /// <returns>Returns the string</returns>
        public virtual string GetString(string id)
        {
            PaintResources r = Resources;
            if (r == null)
            {
                // A missing string comes back as the id in double quotes, so untranslated texts
                // show up on screen.
                return "\"" + id + "\"";
            }
            try
            {
                return r.GetString(id);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return "\"" + id + "\"";
            }
        }

        /// <summary>
        /// This method will retrieve a resource string
        /// </summary>
        /// <param name="id">The resource ID to retrieve</param>
        /// <returns>Returns the string</returns>
        public string GetString(object id)
        {
            if (id == null)
            {
                // A null id gives an empty string rather than quotes.
                return "";
            }
            PaintResources r = Resources;
            if (r == null)
            {
                return "\"" + id.ToString() + "\"";
            }
            try
            {
                return r.GetString(id);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                // Unlike the string overload, a failed lookup here gives an empty string, not the
                // quoted id.
                return "";
            }
        }

        /// <summary>
        /// Gets or sets the font of the text displayed by the control.
        /// </summary>
        /// <value></value>
        /// <returns>The <see cref="T:System.Drawing.Font"></see> to apply to the text displayed by the control. The default is the value of the <see cref="P:System.Windows.Forms.Control.DefaultFont"></see> property.</returns>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                foreach (Control c in Controls)
                {
                    // The new font is pushed to direct children, because setting it on the parent
                    // alone would not replace a font a child set itself.
                    if (c.Font != value)
                    {
                        c.Font = value;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the resource from the specified type.
        /// </summary>
        /// <param name="type">The type of the form where the resource is loaded form </param>
        /// <returns>Returns a resource object</returns>
        protected PaintResources LoadResources(Type type)
        {
            return ResourceManager.Instance.LoadResources(type);
        }

        /// <summary>
        /// Returns a resource string from the specified type.
        /// </summary>
        /// <param name="id">The resource id</param>
        /// <param name="type">The type of the form where the resource is loaded form</param>
        /// <returns>Returns the resource string</returns>
        protected string GetString(string id, Type type)
        {
            PaintResources r = LoadResources(type);
            if (r == null)
            {
                // A missing resource set is logged and gives an empty string.
                // Resources.GetString's own result is returned unchanged.
                Log.Msg(Log.Severity.DEBUG, GetType().ToString() + "::GetString(id, type=" + type.ToString() + ")");
                return string.Empty;
            }
            return r.GetString(id);
        }

        /// <summary>
        /// This method returns a reference to the popup window that is now active. If no popup window is active then null will
        /// be returned.
        /// </summary>
        /// <returns>Returns instance of the TpuPopupBase class</returns>
        public TpuPopupBase TpuGetActivePopupWindow()
        {
            return m_wndActivePopupWindow;
        }

        /// <summary>
        /// This method is called from the popup window when the user has accepted his changes.
        /// </summary>
        /// <param name="tpuPopup">This is the popup window. This parameter is used to get some information back.</param>
        public void TpuShowPopup(TpuPopupBase tpuPopup)
        {
            TpuShowPopup(tpuPopup, TpuPopupLocation.Center);
        }

        /// <summary>
        /// This method is called when the popup window has finished.
        /// </summary>
        /// <param name="tpuPopup">This is the popup form that has finished. If the result was accepted the form still be there.</param>
        protected virtual void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            // The handler is read twice, so a handler removed on another thread between the check
            // and the call can make this fail with a null reference.
            if (OnPopupFinished != null)
            {
                OnPopupFinished(this, new TpuPopupBaseEventArgs(tpuPopup));
            }
        }

        /// <summary>
        /// This class is used when the work thread (TpuGui-thread) is queued.
        /// </summary>
        class JobQueueWork : WorkerThread.JobBase
        {
            /// <summary>
            /// This is the Tpu GUI window reference
            /// </summary>
            private TpuGuiBase m_TpuWindow;
            /// <summary>
            /// This is the work handler
            /// </summary>
            private WorkHandler m_Worker;
            /// <summary>
            /// This is the user defined reference
            /// </summary>
            private object m_User;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="tpuWindow">This is the TPU GUI window refernce</param>
            /// <param name="worker">This is the work method to be executed in the TPU GUi thread</param>
            /// <param name="user">This is the user specified reference</param>
            public JobQueueWork(TpuGuiBase tpuWindow, WorkHandler worker, object user)
            {
                m_TpuWindow = tpuWindow;
                m_Worker = worker;
                m_User = user;
            }

            /// <summary>
            /// This is the main method to be executed.
            /// </summary>
            public override void Main()
            {
                // Exceptions from the work method are logged here, so a failing job does not reach
                // the worker thread.
                try
                {
                    if (m_Worker != null)
                    {
                        m_Worker(m_User);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>
        /// This class is used when queueing a job using two user defined variables 
        /// </summary>
        class JobQueueWork2 : WorkerThread.JobBase
        {
            /// <summary>
            /// This is the Tpu GUI window reference
            /// </summary>
            private TpuGuiBase m_TpuWindow;
            /// <summary>
            /// This is the work handler using two user defined variables
            /// </summary>
            private WorkHandler2 m_Worker;
            /// <summary>
            /// This is also the user defined variable.
            /// </summary>
            private object m_User1;
            /// <summary>
            /// This is also the user defined variable.
            /// </summary>
            private object m_User2;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="tpuWindow">This is the TPU GUI window reference</param>
            /// <param name="worker">This is the work method to be executed in the TPU GUI thread</param>
            /// <param name="user1">This is the user defined reference</param>
            /// <param name="user2">This is the other user defined reference</param>
            public JobQueueWork2(TpuGuiBase tpuWindow, WorkHandler2 worker, object user1, object user2)
            {
                m_TpuWindow = tpuWindow;
                m_Worker = worker;
                m_User1 = user1;
                m_User2 = user2;
            }

            /// <summary>
            /// This is the main method to execute when this job is examined.
            /// </summary>
            public override void Main()
            {
                try
                {
                    if (m_Worker != null)
                    {
                        m_Worker(m_User1, m_User2);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }
        /// <summary>
        /// This is the work handler which is created for work that is done within the TPU GUI thread.
        /// </summary>
        /// <param name="user">This is the user reference object</param>
        protected delegate void WorkHandler(object user);
        /// <summary>
        /// This is the work handler which is created for work that is done within the TPU GUI thread.
        /// </summary>
        /// <param name="user1">This is the user reference object number one</param>
        /// <param name="user2">This is the user reference object number two</param>
        protected delegate void WorkHandler2(object user1, object user2);
        /// <summary>
        /// This method is called in order to put a work method in the queue. The work will be performed in the TPU GUI thread.
        /// </summary>
        /// <param name="workerFunction">This is the work method to be called from within the TPU GUI</param>
        /// <param name="userDefined">This is the parameter string to be sent to the specified work method</param>
        protected void QueueJob(WorkHandler workerFunction, object userDefined)
        {
            // Unlike QueueJob2, this does not check m_iTpuApplication, so it must only be called
            // after a successful Initialize.
            m_iTpuApplication.WorkerThread.AddJob(new JobQueueWork(this, workerFunction, userDefined));
        }
        /// <summary>
        /// This method is called in order to put a work method in the queue. The work will be performed in the TPU GUI thread.
        /// </summary>
        /// <param name="workerFunction">This is the work method to be called from within the TPU GUI</param>
        /// <param name="userDefined1">This is the first parameter string to be sent to the specified work method</param>
        /// <param name="userDefined2">This is the second parameter string to be sent to the specified work method</param>
        protected void QueueJob2(WorkHandler2 workerFunction, object userDefined1, object userDefined2)
        {
            if (m_iTpuApplication != null)
            {
                m_iTpuApplication.WorkerThread.AddJob(new JobQueueWork2(this, workerFunction, userDefined1, userDefined2));
            }
        }
        /// <summary>
        /// This method will hide any message.
        /// </summary>
        protected void TpuHideMessage()
        {
            try
            {
                if (m_iTpuApplication != null)
                {
                    m_iTpuApplication.TpuHideMessage();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method will show a waiting message
        /// </summary>
        /// <param name="text">This is the text to be displayed in the message</param>
        protected void TpuShowWaitingMessage(enumIndicatorText text)
        {
            try
            {
                // BeginInvoke is asynchronous, so the message may appear after this method returns
                // to a background caller.
                if (InvokeRequired)
                {
                    BeginInvoke(new Handler<enumIndicatorText>(TpuShowWaitingMessage), new object[] { text });
                    return;
                }
                // Reading Handle makes sure the window handle exists before the application call.
                IntPtr h = Handle;
                try
                {
                    if (m_iTpuApplication != null)
                    {
                        m_iTpuApplication.TpuShowWaitingMessage(text);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method will show any simple message in the message box... no closing.
        /// </summary>
        /// <param name="message">This is the message to be shown</param>
        protected void TpuShowMessage(string message)
        {
            try
            {
                if (m_iTpuApplication != null)
                {
                    m_iTpuApplication.TpuShowMessage(message);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method will show any simple message in the touch pad panel
        /// </summary>
        /// <param name="message">This is the message to be shown</param>
        /// <param name="indicatorType">This is the indicator type to be shown</param>
        protected void TpuShowMessage(string message, enumIndicatorType indicatorType)
        {
            try
            {
                if (m_iTpuApplication != null)
                {
                    m_iTpuApplication.TpuShowMessage(message, indicatorType);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method will update the progress box, 1-100%
        /// </summary>
        /// <param name="progress">Progress to be shown (1-100)</param>
        protected void TpuSetProgress(int progress)
        {
            try
            {
                if (m_iTpuApplication != null)
                {
                    m_iTpuApplication.TpuSetProgress(progress);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This method is used to enable a shortcut button
        /// </summary>
        /// <param name="shortcut">This is the shortcut to be shown</param>
        /// <param name="enabled">This argument can be true if the shortcut shall be enabled</param>
        protected void EnableShortcut(TpuShortcutBar.TpuShortcut shortcut, bool enabled)
        {
            try
            {
                if (InvokeRequired)
                {
                    // The shortcut is changed on the UI thread, and the caller does not wait for
                    // it.
                    BeginInvoke(new Handler<TpuShortcutBar.TpuShortcut, bool>(EnableShortcut), new object[] { shortcut, enabled });
                    return;
                }

                shortcut.Enabled = enabled;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
    }
}
