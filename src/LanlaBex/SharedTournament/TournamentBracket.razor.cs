/*
 * Code-behind for a Blazor bracket component: the parent supplies a tournament, admin and owner
 * flags, duelists and a change callback, and a Radzen grid field holds bracket rows.
 */
using Majorsoft.Blazor.Components.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Collections.Generic;
using YGOVN2.Shared;
using YGOVN2.Shared.Extension;

namespace SharedTournament
{
    public partial class TournamentBracket
    {
        [Parameter]
        public Tournaments currentItem { get; set; }
        protected RadzenDataGrid<TournamentBracketGrid> grid;
        [Parameter]
        public bool isAdmin { get; set; }
        [Parameter]
        public bool isOwner { get; set; }
        [Parameter]
        public List<Duelist> Duelists { get; set; }
        /// <summary>
        /// Invoking this notifies the parent; if the parent sets no handler, invoking it does
        /// nothing.
        /// </summary>
        [Parameter]
        public EventCallback ChangeBracketEvent { get; set; }
    }
}
