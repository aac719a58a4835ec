using Majorsoft.Blazor.Components.Modal;
using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using System.Linq.Expressions;
using YGOVN2.Shared;

namespace SharedTournament
{
    public partial class TournamentBracket : ComponentBase
    {
        private RadzenDataGrid<DuelistDataGrid> grid;
        public int TotalPlayer;
        public int Round;
        private ModalDialog _dialogEdit;
        private ModalDialog _dialogDelete;
        private ModalDialog _dialogDeleteTeam0;
        private ModalDialog _dialogEditTeam0;
        private ModalDialog _dialogVoteModal;
        private ModalDialog _dialogQrCode;
        bool _modalAnimate = false;
        public bool IsLoading = true;
        public bool IsLoadingModal;
        public bool HasRank = false;
        public string? QrCodeText;
    }
}
