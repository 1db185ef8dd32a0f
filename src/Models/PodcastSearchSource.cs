/*
 * All adds library matches to a text search; ApplePodcasts searches the directory alone.
 */
namespace TCast.Models;

public enum PodcastSearchSource
{
    All,
    ApplePodcasts
}
