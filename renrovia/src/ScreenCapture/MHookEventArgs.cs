/*
 * Carries a ButtonStatus and x, y coordinates as event data; all three are set only by the
 * constructor and exposed through read-only properties.
 */
using System;
using System.Windows.Forms;

namespace ScreenCapture
{
    public class MHookEventArgs : System.EventArgs
    {

        //定义成员变量存储变化 
        private ButtonStatus mButton;
        private int x;
        private int y;
        //定义成员属性 
        public ButtonStatus MButton
        {
            get
            {
                return this.mButton;
            }
        }

        public int X
        {
            get
            {
                return this.x;
            }
        }

        public int Y
        {
            get
            {
                return this.y;
            }
        }
        /// <summary>
        /// Values are stored as given, with no range check.
        /// </summary>
        public MHookEventArgs(ButtonStatus btn, int cx, int cy)
        {
            mButton = btn;
            x = cx;
            y = cy;
        }
    }
}
