/*
 * List screen with one button per video unit, numbered from 1 and showing whether each was
 * watched. A click plays the video unless one is already playing. When the player closes, the
 * video is marked watched and the list is rebuilt through Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoScreen : ListScreen
{
    private VideoUnit playingVideo;

    protected override void AddListItems()
    {
        int index = 1;
        foreach(VideoUnit video in CurriculumControl.GetUnitsOfType<VideoUnit>())
        {
            VideoButton videoButton = AddListButton().GetComponent<VideoButton>();
            videoButton.videoUnit = video;
            videoButton.ShowVideo(index, video.title, PlayerControl.HasVideoBeenWatched(video));
            index++;
        }
    }

    protected override void OnButtonClicked(Button clickedButton)
    {
        if(playingVideo)
        {
            DebugExtras.LogWarning("Already playing a video");
            return;
        }

        playingVideo = clickedButton.GetComponent<VideoButton>().videoUnit;
        // If PlayVideo returns false, playingVideo is cleared so a later click can try again.
        if(!VideoMaster.PlayVideo(playingVideo, OnVideoClosed)) playingVideo = null;
    }

    private void OnVideoClosed()
    {
        // A close callback with no video recorded does nothing.
        if(playingVideo)
        {
            PlayerControl.MarkVideoAsWatched(playingVideo);
            playingVideo = null;
            Init();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UnityEngine.Debug.Log("Watch a video screen started");
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UnityEngine.Debug.Log("Watch a video screen completed");
    }
}
