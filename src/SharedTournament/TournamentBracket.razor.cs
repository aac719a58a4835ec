/*
 * Adds two private fields to a partial Blazor component: a Radzen data grid over duelist rows and
 * a boolean flag.
 */
using Majorsoft.Blazor.Components.Modal;
using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using System.Linq.Expressions;
using YGOVN2.Shared;

namespace SharedTournament
{
    public partial class TournamentBracket : ComponentBase
    {
        /// <summary>
        /// Stays null until something assigns a grid instance.
        /// </summary>
        private RadzenDataGrid<DuelistDataGrid> grid;
        bool _modalAnimate = false;
    }
}
