/*
 * Gives a control an ordered list of validators and a check that runs a candidate string through
 * them. RequestChange stops at the first validator that rejects the value. If the parent is a
 * TpuWindowBase, it shows that validator's warning through the application, or hides any message
 * once everything passes.
 */
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public class TpuControlBaseValidation : TpuControlBase
    {
        // fields
        private List<ValidationBase> m_lstValidationEntries;


        public List<ValidationBase> ValidationEntries
        {
            get
            {
                return m_lstValidationEntries;
            }
        }

        public TpuControlBaseValidation()
            : base()
        { 
            m_lstValidationEntries = new List<ValidationBase>();
        }



        #region change request

        /// <summary>
        /// An empty list returns true. The value and index parameters are passed by reference but
        /// are not changed here.
        /// </summary>
        public virtual bool RequestChange(ref string value, ref int index)
        {
            TpuWindowBase parent = Parent as TpuWindowBase;

            foreach (ValidationBase v in m_lstValidationEntries)
            {
                if (v.Validate(value) == false)
                {
                    if (parent != null)
                    {
                        // A non-empty ResourceID is looked up in Resources if one is set, and is
                        // otherwise shown as literal text. An empty ResourceID hides the message
                        // instead of showing an empty warning.
                        if (v.ResourceID.Length > 0)
                        {
                            if (v.Resources != null)
                            {
                                parent.TpuApplication.TpuShowMessage(v.Resources.GetString(v.ResourceID), enumIndicatorType.Warning);
                            }
                            else
                            {
                                parent.TpuApplication.TpuShowMessage(v.ResourceID, enumIndicatorType.Warning);
                            }
                        }
                        else
                        {
                            parent.TpuApplication.TpuHideMessage();
                        }
                    }

                    // Later validators are not run once one fails.
                    return false;
                }
            }

            // Reaching here means every validator passed, so any earlier warning is cleared.
            // Without a TpuWindowBase parent, no message is shown or hidden.
            if(parent != null)
            {
                parent.TpuApplication.TpuHideMessage();
            }

            return true;
        }

        #endregion
    }
}
