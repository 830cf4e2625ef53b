/*
 * Declares an empty message class: no data, only the implicit default constructor, and no methods.
 */
namespace MediaDownloader.Messages
{
    public class DismissSIPOnSearchMessage
    {
        #region Properties

        #endregion

        #region Constructors

        #endregion

        #region Behaviors

        #endregion
    }
}
