/*
 * Named, per-language set of display strings for a challenge: an in-progress placeholder and texts
 * for success and failure.
 */
namespace Ixremex.Infrastructure.DAL.Entities
{
    public class TranslationsEntity
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Language { get; set; }
        public string PlaceholderChallengeInProgress { get; set; }
        public string ChallengeOutcomeSuccessful { get; set; }
        public string ChallengeOutcomeUnsuccessful { get; set; }

    }
}
