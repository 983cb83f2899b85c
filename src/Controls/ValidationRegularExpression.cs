/*
 * Implements a validation rule that accepts text when a regular expression matches it. The pattern
 * is compiled once in the constructor.
 */
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Resources;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public class ValidationRegularExpression : ValidationBase
    {
        // fields
        private Regex m_Regex;


        // constructors
        public ValidationRegularExpression(string expression)
            : this(expression, string.Empty, null)
        { 
        }

        public ValidationRegularExpression(string expression, string resourceID, DRAVEVIO.Robotics.Paint.Resources.Resources resources)
            : base(resourceID, resources)
        { 
            // An invalid pattern throws here, when the rule is created, rather than during
            // validation.
            m_Regex = new Regex(expression);
        }


        #region ValidationBase Members

        public override bool Validate(string value)
        {
            // IsMatch succeeds on a match anywhere in the string, so the pattern needs anchors to
            // require a whole-string match.
            return m_Regex.IsMatch(value);
        }

        #endregion
    }
}
