///////////////////////////////////////////////////////////////////////////////
//Font Check
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Linq;

public class UnicodeRange
{
     public IEnumerable<int> range = null;
    public int start;
    public int end;

    public UnicodeRange(int startIndex, int endIndex)
    {
        this.start = startIndex;
        this.end = endIndex;
        // The range is built once here, so changing start or end later does not update it. If end
        // is less than start, Enumerable.Range throws for the negative count.
        this.range = Enumerable.Range(start, Count);
    }

    /// <summary>
    /// Here end is exclusive. For example, start 65 and end 91 give a count of 26, covering the
    /// values 65 through 90.
    /// </summary>
    public int Count
    {
        get
        {
            return end - start;
        }
    }
}
