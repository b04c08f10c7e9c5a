namespace Miveno.Chatbots.Team.Core
{
    /// <summary>Where an inbound [TEXT] marker should be routed.</summary>
    public enum MarkerRoute
    {
        /// <summary>Nothing is open / no active team to adopt - show the panel picker.</summary>
        ShowPicker = 0,
        /// <summary>The active conversation is a presentation whose presenter is me.</summary>
        Presentation = 1,
        /// <summary>A local team group window for the same team is open.</summary>
        LocalTeam = 2,
        /// <summary>A local 1:1 chat window for the addressed avatar is open.</summary>
        LocalSingle = 3,
    }

    /// <summary>
    /// Pure resolver for where an inbound [TEXT] marker belongs: an
    /// active team presentation addressed to me, else my open team panel for that
    /// team, else my open single-avatar chat window, else the panel picker.
    /// Pure .NET - unit-testable in the EditMode LogicTests assembly.
    /// </summary>
    public static class MarkerRouteResolver
    {
        static bool SameNonEmpty(string a, string b)
        {
            // Two empty or null ids never count as a match, so a missing id cannot pull a marker
            // into the wrong window.
            return !string.IsNullOrEmpty(a)
                   && !string.IsNullOrEmpty(b)
                   && string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// <paramref name="targetIsTeamMember"/>: the addressed character is a member
        /// of the profile team <paramref name="targetTeamId"/>. When true, the
        /// presentation branch only matches a presentation whose team is the same team.
        /// </summary>
        public static MarkerRoute Resolve(
            bool targetIsTeamMember,
            string  targetTeamId,
            bool   presentationActive,
            bool   presentationIAmPresenter,
            string presentationTeamId,
            bool   teamPanelOpen,
            string teamPanelTeamId,
            bool   singleChatWindowOpen,
            bool   singleChatTargetsThisAvatar,
            string targetCharacterId = null,
            string presentationCharacterId = null)
        {
            // A team-member marker is never routed to a single-avatar window; it goes to a
            // presentation, then to the team panel, and otherwise to the picker.
            if (targetIsTeamMember)
            {
                if (presentationActive && presentationIAmPresenter
                    && SameNonEmpty(presentationTeamId, targetTeamId))
                    return MarkerRoute.Presentation;
                if (teamPanelOpen && SameNonEmpty(teamPanelTeamId, targetTeamId))
                    return MarkerRoute.LocalTeam;
                return MarkerRoute.ShowPicker;
            }

            // 1:1 marker: the addressed character is not a profile-team member. A
            // presentation is adopted only when it is about the same character.
            if (presentationActive && presentationIAmPresenter
                && SameNonEmpty(presentationCharacterId, targetCharacterId))
                return MarkerRoute.Presentation;
            // The single-chat route depends only on the caller's flags; no character id is
            // compared here.
            if (singleChatWindowOpen && singleChatTargetsThisAvatar)
                return MarkerRoute.LocalSingle;
            return MarkerRoute.ShowPicker;
        }
    }
}
