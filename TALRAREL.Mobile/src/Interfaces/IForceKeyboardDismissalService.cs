namespace TALRAREL.Mobile.Interfaces
{
    /// <summary>
    /// Forces the keyboard to be dismissed on the given platform
    /// </summary>
    public interface IForceKeyboardDismissalService
    {
        /// <summary>
        /// Dismisses the on-screen keyboard.
        /// </summary>
        void DismissKeyboard();
        void ShowKeyboard();
    }
}
