namespace SQLMon
{
    #region using directives

    using System;
    using System.Linq;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// While it lives, the form shows the wait cursor and the given items are disabled. Dispose
    /// puts back the cursor and each item's Enabled as they were, so blocks may nest.
    /// </summary>
    public class DisposableState : IDisposable
    {
        private readonly Form form;
        private readonly Cursor cursor;
        private readonly ToolStripItem[] items;
        private readonly bool[] enabled;

        public DisposableState(Form form, ToolStripItem[] items)
        {
            this.form = form;
            this.items = items;
            cursor = form.Cursor;
            enabled = items.Select(i => i.Enabled).ToArray();
            form.Cursor = Cursors.WaitCursor;
            foreach (var item in items)
            {
                item.Enabled = false;
            }
        }

        public void Dispose()
        {
            form.Cursor = cursor;
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Enabled = enabled[i];
            }
        }
    }
}
