/*
 * Wraps one field control and forwards Render calls to it, so any Control subclass renders the
 * same way.
 */
using Calsarex.Controls.UI.Controls;

namespace Calsarex.Controls.UI.Controls
{
    public class ControlContext
    {
        private readonly Control _control;
     
        public ControlContext(Control control)
        {
            _control = control;
        }
    
        public string Render(string val)
        {
            return _control.Render(val);
        }
    }
}
