/*
 * Record with value equality that pairs an integer id with a viewer handle string.
 */
namespace TCast.Services;

public sealed record RecommendationRemoveRequest(int Id, string ViewerHandle);
