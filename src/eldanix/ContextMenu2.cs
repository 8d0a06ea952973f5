namespace eldanix
{
    #region Using directives

    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Context menu with friendly LISP-like syntax for constructing menu items
    /// </summary>
    /// <example>
    /// ContextMenu2 menus =
    ///   new ContextMenu2("Help ctx menu",
    ///                    "1st item",
    ///                    ContextMenu2.ENTER,
    ///                    "Sub 1st item",
    ///                    ContextMenu2.LEAVE,
    ///                    "2nd item");
    /// // Shows the menu and waits for user input
    /// // selected_item will contain the number of 'selected' menu item
    /// // or -1 in case nothing was selected
    /// int selected_item = menus.Show(this, new Point(10, 10));
    /// </example>
    [ComVisible(false)]
    public class ContextMenu2 : ContextMenu
    {
        /// <summary>
        /// Increases current nesting level
        /// </summary>
        public const string ENTER = "$$ContextMenu2$$EnterSubMenu";

        /// <summary>
        /// Decreases current nesting level
        /// </summary>
        public const string LEAVE = "$$ContextMenu2$$LeaveSubMenu";

        #region Private section
        #region Related to ContextMenu menu

        protected System.Windows.Forms.MenuItem selected_item;
        #endregion

        /// <summary>
        /// Remembers what number corresponds to which menu item
        /// </summary>
        protected readonly Hashtable items = new Hashtable();
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="items">A description of the menu.</param>
        /// <remarks>The format of the parameters is:
        /// +-----------------------+--------------------------------+
        /// | "Foo"                 | simplest menu item             |
        /// | ContextMenu2.ENTER    | starts a submenu               |
        /// |   "A"                 | item of the submenu            |
        /// |   ContextMenu2.ENTER  | submenu inside a submenu       |
        /// |     "I"               | ---"---                        |
        /// |     "II"              | ---"---                        |
        /// |   ContextMenu2.LEAVE  | end of a submenu               |
        /// | ContextMenu2.LEAVE    | end of a submenu               |
        /// | "Bar"                 |                                |
        /// +-----------------------+--------------------------------+
        /// 
        /// ENTER opens a submenu of the last added item; an ENTER with no
        /// preceding item is ignored, as is a LEAVE at the top level.
        /// 
        /// Example:
        /// new ContextMenu2("File", "Open", "Close", ContextMenu2.ENTER, "1", "2", "3", ContextMenu2.LEAVE, "Quit")
        /// 
        /// puts "1", "2" and "3" into a submenu of "Close".
        /// </remarks>

        public ContextMenu2(params string[] items) // menu description
        {
            // The top of the stack is the collection that receives new items; the bottom is always
            // this menu's MenuItems.
            Stack levels = new Stack(); // stack of items collections
            levels.Push(MenuItems);
            for (int i = 0; i < items.Length; i++) {
                Menu.MenuItemCollection  current;
                current = (Menu.MenuItemCollection)levels.Peek();

                switch (items[i]) {
                case ENTER:
                    // An ENTER with no item before it at this level has nothing to nest under, so
                    // it is skipped.
                    if (current.Count == 0)
                        continue;
                    levels.Push(((MenuItem)current[current.Count - 1]).MenuItems);
                    break;
                case LEAVE:
                    // A LEAVE at the top level is ignored, so the root collection is never popped.
                    if (levels.Count >= 2)
                        levels.Pop();
                    break;
                default:
                    MenuItem item = new MenuItem(items[i], new System.EventHandler(MenuItem_click));
                    current.Add(item);
                    // Items map to their position in the argument list, markers included. In the
                    // "File" example, "1" gets 3, not 2.
                    this.items[item] = i;
                    break;
                }
            }
        }

        // Usage: index = this.Show(control, new Point(X, Y))
        /// <summary>
        /// Shows the context menu and waits for the user selection.
        /// </summary>
        /// <param name="control">The window who's context menu this menu is.</param>
        /// <param name="pos">Position to show the menu at.</param>
        /// <returns>Returns the index of the selected menu item, or -1 if the user
        /// dismissed the menu without selecting an item.</returns>

        // Invokes the standard ContextMenu::Show() and waits
        // Returns the number of selected menu item, or -1
        // if nothing was selected
        public int Show(Control control, Point pos)
        {
            // The click handler sets this field while base.Show is running, so it has to be reset
            // first or a previous choice would leak through.
            selected_item = null;
            base.Show(control, pos);
            if (selected_item == null)
                return -1;
            // Every item was registered in the constructor, so the lookup always finds it.
            return (int)items[selected_item];
        }

        /// <summary>
        /// Shows the context menu and waits for the user selection.
        /// </summary>
        /// <param name="control">The window who's context menu this menu is.</param>
        /// <param name="pos">Position to show the menu at.</param>
        /// <param name="index">Will receive the index of the selected menu item, or -1
        /// if the user dismissed the menu without selecting an item.</param>
        /// <returns>False if the user dismissed the menu without selecting an item.</returns>
        public bool Show(Control control, Point pos, out int index)
        {
            // The result is -1 only when nothing was chosen; real indices start at 0.
            index = this.Show(control, pos);
            return (index != -1);
        }

        protected void MenuItem_click(object sender, System.EventArgs e)
        {
            selected_item = sender as MenuItem;
        }
    }
}
