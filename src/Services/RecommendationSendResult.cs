/*
 * Record with value equality that carries a success flag, an integer id and a share URL.
 */
namespace TCast.Services;

public sealed record RecommendationSendResult(bool Ok, int Id, string ShareUrl);
