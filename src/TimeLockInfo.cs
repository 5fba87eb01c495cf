/// <summary>
/// Holds per-window time offsets for cursors and screen centers, stored as decimals in two
/// ArrayLists indexed by cursor or screen number and created only on first set. The getters return
/// 0 for a null list or an index out of range. The setters ignore negative indexes and pad with
/// zeros up to the index before storing.
/// </summary>
internal class TimeLockInfo
{
    public Zalrotor.LogicAnalyzer.Common.IDataWindow Window;

    public System.Collections.ArrayList CursorOffset;

    public System.Collections.ArrayList CenterOffset;

    public decimal GetCursorOffset(int cursor)
    {
        System.Collections.ArrayList offsets = CursorOffset;
        if (offsets == null)
        {
            return 0m;
        }
        if (cursor >= 0 && cursor < offsets.Count)
        {
            // The cast expects a boxed decimal, which is what the setters store.
            return (decimal)CursorOffset[cursor];
        }
        return 0m;
    }
    
    public decimal GetCenterOffset(int screen)
    {
        System.Collections.ArrayList offsets = CenterOffset;
        if (offsets == null)
        {
            return 0m;
        }
        if (screen >= 0 && screen < offsets.Count)
        {
            return (decimal)CenterOffset[screen];
        }
        return 0m;
    }
    
    public void SetCursorOffset(int cursor, decimal offset)
    {
        if (cursor >= 0)
        {
            if (this.CursorOffset == null)
            {
                this.CursorOffset = new System.Collections.ArrayList();
            }
            uint missing;
            int count = this.CursorOffset.Count;
            if (count <= cursor)
            {
                // Because count <= cursor, missing is at least 1, so the do-while adds the right
                // number of zeros. For example, count 1 and cursor 4 give missing 4, which fills
                // indexes 1 to 4 before index 4 is overwritten.
                missing = (uint)(cursor - count + 1);
                do
                {
                    decimal value = 0m;
                    this.CursorOffset.Add(value);
                    missing = missing - 1u;
                }
                while (missing > 0u);
            }
            this.CursorOffset[cursor] = offset;
        }
    }
    
    public void SetCenterOffset(int screen, decimal offset)
    {
        if (screen >= 0)
        {
            if (CenterOffset == null)
            {
                CenterOffset = new System.Collections.ArrayList();
            }
            uint missing;
            int count = CenterOffset.Count;
            if (count <= screen)
            {
                missing = (uint)(screen - count + 1);
                do
                {
                    decimal value = 0m;
                    CenterOffset.Add(value);
                    missing = missing - 1u;
                }
                while (missing > 0u);
            }
            CenterOffset[screen] = offset;
        }
    }
}
