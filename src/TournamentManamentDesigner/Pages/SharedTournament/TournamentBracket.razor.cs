using Majorsoft.Blazor.Components.Loading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using InterfaceService;
using YGOVN2.Shared;
using ShareLoading;
using ShareComponent;
using Microsoft.AspNetCore.Components.Authorization;
using YGOVN2.Shared.Extension;

namespace SharedTournament
{
    public partial class TournamentBracket : ComponentBase
    {
    }
}
