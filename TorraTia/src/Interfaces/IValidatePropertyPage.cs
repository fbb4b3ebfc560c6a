/*
 * A page validation contract; Success is an alias of Passed.
 */
namespace TorraTia.Interfaces
{
    interface IValidatePropertyPage
    {
        ValidationActionType IsPageDataValid();
    }

    enum ValidationActionType
    {
        NoneRequired,
        Passed,
        Failed,
        Success = Passed
    }
}
