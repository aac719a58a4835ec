/*
 * Records a bracket entry's result. The point buttons change the entry's Point, and the dialog's
 * two buttons set its Winner. Each change then goes through SaveResult, which stores the entry
 * through the tournament service and then raises ChangeBracketEvent.
 */
using InterfaceService.Services;
using Majorsoft.Blazor.Components.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using YGOVN2.Shared;

namespace SharedTournament
{
    public partial class TournamentBracket
    {
        [Inject]
        private ITournamentService _tournamentService { get; set; }

        private ModalDialog modalResultContainer;
        private RenderFragment resultHeader;
        private RenderFragment resultContent;

        public Task IncreaseDuelistPoint(TournamentBracketGrid duelist)
        {
            duelist.Point++;
            return SaveResult(duelist);
        }

        public Task DecreaseDuelistPoint(TournamentBracketGrid duelist)
        {
            // No lower bound is kept, so the point can go below zero.
            duelist.Point--;
            return SaveResult(duelist);
        }

        // Lets an admin or the owner set the entry's result in a dialog.
        public Task EditDuelist(TournamentBracketGrid duelist)
        {
            resultHeader = header => header.AddMarkupContent(0, $"<h5>Kết quả của #{duelist.DuelistId}</h5>");
            resultContent = content =>
            {
                AddResultButton(content, 0, "btn btn-success m-1", duelist, true, "Thắng");
                // Starts at 4 because each button takes sequence numbers sequence to sequence + 3,
                // so the two buttons never share one.
                AddResultButton(content, 4, "btn btn-secondary m-1", duelist, false, "Thua");
            };
            // The fragments are set before the re-render, so the dialog shows this entry's header
            // and buttons when it opens.
            StateHasChanged();
            return modalResultContainer.Open();
        }

        private void AddResultButton(RenderTreeBuilder builder, int sequence, string cssClass, TournamentBracketGrid duelist, bool winner, string text)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create(this, async () =>
            {
                // The dialog closes only after the save and the event finish.
                duelist.Winner = winner;
                await SaveResult(duelist);
                await modalResultContainer.Close();
            }));
            builder.AddContent(sequence + 3, text);
            builder.CloseElement();
        }

        private async Task SaveResult(TournamentBracketGrid duelist)
        {
            await _tournamentService.EditTournamentBracketGrid(duelist);
            await ChangeBracketEvent.InvokeAsync();
        }
    }
}
