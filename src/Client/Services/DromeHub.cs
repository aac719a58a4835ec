using Microsoft.AspNetCore.SignalR;

namespace Client.Services
{
    // The drome page's live updates: a change made in one browser reloads the page in the others.
    public class DromeHub : Hub
    {
        public Task Send(string method) => Clients.Others.SendAsync(method);
    }
}
