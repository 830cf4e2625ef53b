/*
 * Declares a message class with no members, so an instance holds no data beyond its type.
 */
namespace MediaDownloader.Messages
{
    public class ExpandSearchBoxMessage
    {
        #region Properties

        #endregion

        #region Constructors

        #endregion

        #region Behaviors

        #endregion
    }
}
