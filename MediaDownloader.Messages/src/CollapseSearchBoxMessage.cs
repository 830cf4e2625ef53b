/*
 * Declares a message class with no fields, constructors or methods, so instances carry no data.
 */
namespace MediaDownloader.Messages
{
    public class CollapseSearchBoxMessage
    {
        #region Properties

        #endregion

        #region Constructors

        #endregion

        #region Behaviors

        #endregion
    }
}
