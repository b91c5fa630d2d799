namespace com.renvavo.infra.ui
{
    /// <summary>
    /// A control that takes part in LnContainer's tab navigation; getSelectedObject gives the
    /// object it shows, or null.
    /// </summary>
    public interface LnItem
    {
        object getSelectedObject();
    }
}
