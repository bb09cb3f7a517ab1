using System;
using System.Windows.Input;

namespace Cymemex.Common.Infrastructure.UIHelpers
{
    /// <summary>
    /// Shows a cursor over the whole application for the life of a using block, for example
    /// <c>using (new OverrideCursor(Cursors.Wait)) { ... }</c>; the cursor that was set before comes
    /// back on Dispose, also when the block throws. A null cursor shows the normal cursors meanwhile.
    /// </summary>
    public class OverrideCursor : IDisposable
    {
        private readonly Cursor previous;
        private bool disposed;

        public OverrideCursor(Cursor cursor)
        {
            previous = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(cursor);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            MouseExt.SafeOverrideCursor(previous);
        }
    }
}
