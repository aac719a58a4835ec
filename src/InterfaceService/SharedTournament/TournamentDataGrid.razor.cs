/*
 * Code-behind for a Blazor component holding parent-supplied parameters (a tournament, a rank
 * flag, duelist rows) and a field for a Radzen grid of those rows.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using System.Collections.Generic;
using YGOVN2.Shared;
using YGOVN2.Shared.Extension;

namespace SharedTournament
{
    public partial class TournamentDataGrid
    {
        [Parameter]
        public Tournaments currentItem { get; set; }
        [Parameter]
        public bool HasRank { get; set; }
        [Parameter]
        public List<DuelistDataGrid> DuelistDataGridList { get; set; }
        private RadzenDataGrid<DuelistDataGrid> grid;
    }
}
