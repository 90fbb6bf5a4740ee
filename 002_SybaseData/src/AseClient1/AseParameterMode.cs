namespace Sybase.Data.AseClient1
{
    /// <summary>
    /// Determine the mode of parameter count for compiling:
    /// named parameters 'name' or position parameters '?'.
    /// </summary>
    internal enum AseParameterMode
    {
        /// <summary>
        /// Index is for positional '?' markers; Name is for named parameters.
        /// </summary>
        Index,
        Name
    }
}
