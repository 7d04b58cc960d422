/*
 * Defines an empty internal page model class whose constructor does nothing.
 */
namespace ZenraTro.PageModels
{
    class BasePageModel
    {
        public BasePageModel()
        {
        }
    }
}
