/*
 * Blazor page code-behind for a tournament bracket: tournament data is reloaded through
 * dromeService whenever parameters are set. On the first render it starts the automatic
 * tournament, then registers several SignalR and backup handlers one after another. After a short
 * pause it installs a callback that decides how each competitor's duel joining opens.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using YGOVN2.Shared;
using Majorsoft.Blazor.Components.Loading;
using Radzen.Blazor;
using System.Linq.Expressions;
using ShareComponent;

namespace SharedTournament
{
    public partial class TournamentBracket
    {
        /// <summary>
        /// Runs on every parameter change, not only at first load, so each change triggers a fresh
        /// InitAllTournamentData call.
        /// </summary>
        protected async override Task OnParametersSetAsync()
        {
            await base.OnInitializedAsync();

            await dromeService.InitAllTournamentData();
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // Limits the auto run and handler registration to one time per component instance;
            // later renders would otherwise register the same subscriptions again.
            if (firstRender)
            {
                await dromeService.RunAutoTournament();

                // These setup calls start only after RunAutoTournament completes and run strictly
                // in this order, each awaited.
                await dromeService.InitAutoReRenderPageSignalR();
                await dromeService.InitRegisterDuelistWithoutTeamSignalR();
                await dromeService.InitBackUpAfterUIUpdate();
                await dromeService.InitRefreshTournamentSignalR();
                await dromeService.InitAutoUpdateRankVoteSignalR();

                // ValidateStatus is assigned half a second after setup, so any status check before
                // then uses whatever callback was set before.
                await Task.Delay(500);
                
                // Lost and Loss both route to the waiting path; every other status goes straight
                // to OpenJoinDuel.
                dromeService.ValidateStatus = (s) =>
                {
                    switch (s.GetStatus())
                    {
                        case CompetitorStatus.Lost:
                        case CompetitorStatus.Loss:
                            Console.WriteLine("==================================================");
                            Console.WriteLine("==================================================");
                            Console.WriteLine("Di vào case lost/loss trong validate myFunc of status do not fill data for the second duelists");
                            Console.WriteLine("==================================================");
                            Console.WriteLine("==================================================");
                            // The competitor is put into waiting for an opponent before joining is
                            // opened.
                            s.WaitForOpponent();
                            s.OpenJoinDuel();
                            break;

                        default:

                            Console.WriteLine("==================================================");
                            Console.WriteLine("==================================================");
                            Console.WriteLine("Không case lost/loss trong validate myFunc of status đang truyền default join");
                            Console.WriteLine("==================================================");
                            Console.WriteLine("==================================================");
                            s.OpenJoinDuel();
                            break;
                    }
                };
            }
        }
    }
}
