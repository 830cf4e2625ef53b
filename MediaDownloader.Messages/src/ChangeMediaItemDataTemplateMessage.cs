/*
 * Declares a message class whose only content is one public, untyped Item field, which can hold
 * any object.
 */
namespace MediaDownloader.Messages
{
    public class ChangeMediaItemDataTemplateMessage
    {
        #region Properties

        public object Item;

        #endregion

        #region Constructors

        #endregion

        #region Behaviors

        #endregion
    }
}
