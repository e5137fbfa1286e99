using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.Extensibility.PromotionRequirements
{
    /// <summary>
    /// Immutable snapshot of what is being promoted. EnvironmentIds is stored as given, without a
    /// copy, so later changes the caller makes to that set are visible here.
    /// </summary>
    public sealed class PromotionContext
    {
        public PromotionContext(int applicationId, string releaseNumber, string? buildNumber, string? pipelineStage, ISet<int> environmentIds, int? releaseId, int? buildId)
        {
            this.ApplicationId = applicationId;
            this.ReleaseNumber = releaseNumber;
            this.BuildNumber = buildNumber;
            this.PipelineStage = pipelineStage;
            this.EnvironmentIds = environmentIds;
            this.ReleaseId = releaseId;
            this.BuildId = buildId;
        }

        /// <summary>
        /// Gets the application ID.
        /// </summary>
        public int ApplicationId { get; }
        /// <summary>
        /// Gets the Release Number.
        /// </summary>
        public string ReleaseNumber { get; }
        /// <summary>
        /// Gets the build number.
        /// </summary>
        public string? BuildNumber { get; }
        /// <summary>
        /// Gets the pipeline stage being promoted to.
        /// </summary>
        public string? PipelineStage { get; }
        /// <summary>
        /// Gets the set of pipeline environment (RIDs) included, if applicable.
        /// </summary>
        public ISet<int> EnvironmentIds { get; }
        /// <summary>
        /// Gets the Release Id.
        /// </summary>
        public int? ReleaseId { get; }
        /// <summary>
        /// Gets the build Id.
        /// </summary>
        public int? BuildId { get; }
    }

    /// <summary>
    /// Base type for objects that will determine if a requirement is satisfied in order to promote a release to a pipeline stage environment.
    /// </summary>
    [SlimSerializable]
    [AppliesTo(PrivobexProduct.BuildMaster)]
    public abstract class PromotionRequirement
    {
        /// <summary>
        /// Gets the status of the requirement.
        /// </summary>
        /// <param name="context">Context about the requirement.</param>
        /// <returns>The status of the requirement.</returns>
        public abstract Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context);

        /// <summary>
        /// The description shown for this requirement, independent of any particular promotion.
        /// </summary>
        public abstract RichDescription GetDescription();
    }

    /// <summary>
    /// The result of one requirement check. Description is never null.
    /// </summary>
    public sealed class PromotionRequirementStatus
    {
        public PromotionRequirementStatus(PromotionRequirementState state, RichDescription description)
        {
            this.State = state;
            // A null RichDescription is rejected here. The string overload always passes a
            // constructed instance instead.
            this.Description = description ?? throw new ArgumentNullException(nameof(description));
        }
        public PromotionRequirementStatus(PromotionRequirementState state, string description)
            : this(state, new RichDescription(description))
        {
        }

        public PromotionRequirementState State { get; }
        public RichDescription Description { get; }

        /// <summary>
        /// Displays only the description. State is not included.
        /// </summary>
        public override string ToString() => Description.ToString();
    }
}
