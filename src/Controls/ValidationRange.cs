using System;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public class ValidationRange : ValidationBase
    {
        // fields
        private double m_dMin;
        private double m_dMax;


        // constructors
        public ValidationRange(double min, double max)
            : this(min, max, string.Empty, null)
        {
        }

        public ValidationRange(double min, double max, string text)
            : this(min, max, text, null)
        { 
        }

        public ValidationRange(double min, double max, string resourceID, DRAVEVIO.Robotics.Paint.Resources.Resources resources)
            : base(resourceID, resources)
        {
            m_dMin = min;
            m_dMax = max;
        }


        #region ValidationBase Members

        public override bool Validate(string value)
        {
            try
            {
                double d = DRAVEVIO.Robotics.Paint.Convert.Convert.ToDouble(value);
                // Both bounds are inclusive. With min 0 and max 100, "100" passes and "100.5"
                // fails. A NaN result fails both comparisons and is rejected.
                return d >= m_dMin && d <= m_dMax;
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        #endregion
    }
}
