using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    /// <summary>
    /// Useful methods.
    /// </summary>
    public class Common : ICommon
    {
        /// <summary>
        /// Gets a tag and delete it in the input text.
        /// </summary>
        /// <param name="strFind">Text to find.</param>
        /// <param name="strInput">Input text.</param>
        /// <param name="strTag">Output tag founded.</param>
        public void GetTag(string strFind, ref string strInput, ref string strTag)
        {
            int intPos, intPos2;
            string strShort, strTemp;
            strShort = "";
            strTemp = "";

            // If strFind is absent, strInput and strTag are both left unchanged.
            intPos = strInput.IndexOf(strFind);
            if (intPos >= 0)
            {
                // The tag runs from the match through the first ']' after it, so one must follow;
                // e.g. input "ab[x1]cd" with strFind "[x" gives tag "[x1]" and input "abcd".
                intPos2 = strInput.IndexOf("]", intPos);
                strTag = strInput.Substring(intPos, intPos2 - intPos + 1);
                strShort = strInput.Substring(intPos);
                strShort = strShort.Substring(strTag.Length);
                if (strInput != "" && intPos < strInput.Length)
                {
                    strTemp = strInput.Remove(intPos);
                }
                strInput = strTemp + strShort;
            }
        }
    }
}
