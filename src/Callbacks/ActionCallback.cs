namespace Callbacks
{
    /// <summary>
    /// Parameterless callback, raised by MouseActivityFilter on mouse activity.
    /// </summary>
    internal delegate void ActionCallback();
}
