using System;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Signature of a deleagate Handler returning void and
    /// accepting a TSender and TValue
    /// </summary>
    public delegate void EventHandler<TSender, TValue>(TSender sender,
                                                        TValue value);

    /// <summary>
    /// Interface for the Uas functionality of the Menus
    /// </summary>
    public interface IMenuUas
    {
        /// <summary>
        /// Mehtod for checking whether an User has a certein Grant and PIN associated
        /// with the Menu
        /// </summary>
        bool CheckIfUserHasGrant(string grantName, string mode);
        /// <summary>
        /// Event that is fired when something is changed within the Menu
        /// This will be typically something connected to the Uas
        /// </summary>
        event Handler<IMenuUas> Changed;
    }
}
