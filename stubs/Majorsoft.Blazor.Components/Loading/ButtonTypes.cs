// Stand-in for Majorsoft.Blazor.Components.Loading.ButtonTypes: the HTML type of a LoadingButton.
namespace Majorsoft.Blazor.Components.Loading
{
    public enum ButtonTypes
    {
        Button,
        Submit,
        Reset
    }
}
