using System.Linq;
using System.Text.RegularExpressions;

namespace AlriRex.ViewModels
{
    public class ApplicationViewModel
    {
        /// <summary>
        /// True only when the typed input is all digits and, where the tool tip gives a range
        /// "min-max", the text it makes (currentText + input) does not exceed max. Example: "5"
        /// typed after "10" with the tool tip "0-100" makes 105 and is refused.
        /// </summary>
        public static bool IsValidTextInputNumericOnly(string input, string currentText, string toolTip)
        {
            if (string.IsNullOrEmpty(input) || !input.All(c => c >= '0' && c <= '9'))
                return false;
            Match range = Regex.Match(toolTip ?? "", @"(\d+)\s*-\s*(\d+)");
            if (!range.Success)
                return true;
            return decimal.TryParse(currentText + input, out decimal value) && value <= decimal.Parse(range.Groups[2].Value);
        }
    }
}
