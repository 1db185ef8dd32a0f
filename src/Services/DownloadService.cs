/*
 * Downloads an episode's audio to its show folder and records the local path in the database. The
 * folders are created first. The remote stream is then copied into a file that File.Create
 * overwrites if it already exists. Only after the copy finishes is the path saved and returned.
 * Optional progress messages mark the start and the end.
 */
using System.IO;
using System.Net.Http;
using TCast.Models;

namespace TCast.Services;

public sealed class DownloadService
{
    private readonly PathService _paths;
    private readonly PodcastDatabase _database;
    private readonly HttpClient _http = new();

    public DownloadService(PathService paths, PodcastDatabase database)
    {
        _paths = paths;
        _database = database;
    }

    public async Task<string> DownloadEpisodeAsync(PodcastShow show, PodcastEpisode episode, IProgress<string>? status = null)
    {
        _paths.EnsureShowFolders(show);
        var targetPath = _paths.GetEpisodeDownloadPath(show, episode);
        // Creates the target file's own parent directory, because File.Create fails when that
        // directory is missing.
        Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);

        status?.Report($"Downloading {episode.Title}");
        await using var remote = await _http.GetStreamAsync(episode.EpisodeUrl);
        await using var local = File.Create(targetPath);
        await remote.CopyToAsync(local);
        // Runs only after a complete copy; an exception from the request or the copy skips it and
        // leaves any partial file on disk.
        await _database.SaveEpisodeLocalPathAsync(episode.Id, targetPath);
        status?.Report($"Download complete: {episode.Title}");
        return targetPath;
    }
}
