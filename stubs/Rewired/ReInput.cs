// Stand-in for Rewired (input plugin): ReInput, the entry point that hands out the input players.
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> playersById = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                // Any id gets a new player here; Rewired returns null for an id it doesn't know.
                if (!playersById.TryGetValue(playerId, out Player player))
                {
                    player = new Player();
                    playersById.Add(playerId, player);
                }
                return player;
            }
        }
    }
}
