// Each layout item keeps a size that is resized to fit in the layout area.
// The size can binary be chosen to be per element or per row/column depending on desired appearence.




namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Used to control how the parts of the curved rect will be resized.
    /// </summary>
    public enum ResolutionMode
    {
        None, // support anything as long as it's default value stays constant (0) by default so there's no compatiblity issues
        /// <summary>
        /// PerSegment is 1 and PerLine is 2; reordering members changes these numbers.
        /// </summary>
        PerSegment, // increase effeciency
        PerLine // minimum resource usage
    }
}
