/*
 * Carries filter-parsing errors together with the character ranges they concern. VerifyPosition
 * holds one start and length, and VerifyException keeps the plain message alongside a list of
 * positions, which it appends to Message.
 */
using System;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
    public class VerifyPosition
    {
        public int Start { get; }

        public int Length {get;}

        public VerifyPosition(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public override string ToString()
        {
            // A single-character position prints as its start alone, for example 7; any other
            // length prints start and end, so start 4 with length 3 gives 4-7 and length 0 gives
            // 4-4.
            if( Length == 1 )
            {
                return string.Format("{0}", Start);
            }
            return string.Format("{0}-{1}", Start, Start + Length);
        }
    }

    [Serializable]
    public class VerifyException : Exception
    {
        public VerifyException(string message, int start, int length) : base (message)
        {
            // BaseMessage keeps the text without positions so callers can compare it with resource
            // strings, as the syntax check does.
            BaseMessage = message;
            VerifyPosition p = new VerifyPosition(start, length);
            Positions = new List<VerifyPosition>();
            Positions.Add(p);
        }

        public VerifyException(string message, List<VerifyPosition> positions) : base (message)
        {
            BaseMessage = message;
            // The list is copied, so later changes to the caller's list do not reach the
            // exception.
            Positions = new List<VerifyPosition>(positions);
        }

        public List<VerifyPosition> Positions { get; }
        public string               BaseMessage { get; private set; }

        public override string Message
        {
            get
            {
                // For base text 'Bad operator' with positions (3,1) and (5,2), this yields 'Bad
                // operator: 3, 5-7'.
                string s = base.Message + ": ";
                bool first = true;
                foreach (VerifyPosition v in Positions)
                {
                    if (!first)
                        s += ", ";
                    s += v?.ToString();
                    first = false;
                }
                return s;
            }
        }

        public override string ToString()
        {
            return Message + "\n" + StackTrace.ToString();
        }
    }
}
