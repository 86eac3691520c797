// The menus: scene flow, campaign, world map, reward panels and sound options, through the game's own classes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	public MenuTests()
	{
		AudioManager.Instance.m_tempMuted = new bool[3];
	}

	static AudioSource Source(string name, AudioSourceExtras.eType type, float volume)
	{
		GameObject go = new GameObject(name);
		AudioSource source = go.AddComponent<AudioSource>();
		source.volume = volume;
		go.AddComponent<AudioSourceExtras>().m_SoundType = type;
		return source;
	}

	[Fact]
	public void SoundOptionsMuteSavedAndAppliedAndMusicShuffles()
	{
		AudioSource music = Source("music", AudioSourceExtras.eType.MUSIC, 0.8f);
		AudioSource sfx = Source("sfx", AudioSourceExtras.eType.SFX, 0.5f);
		OptionControls options = Ui.Add<OptionControls>("Options");
		UIStateToggleBtn musicBtn = Ui.Button<UIStateToggleBtn>("musicBtn", options, "OptionsMusicToggle");
		Ui.Button<UIStateToggleBtn>("soundBtn", options, "OptionsSoundToggle");
		Frames(1);

		Ui.Tap(musicBtn);
		Assert.Equal("Off", musicBtn.StateName);
		Assert.Equal(1, PlayerPrefs.GetInt("OptionsMusicMuted"));
		Assert.Equal(0f, music.volume);
		Assert.Equal(0.5f, sfx.volume);
		Ui.Tap(musicBtn);
		Assert.Equal(0.8f, music.volume);
		Ui.Tap(musicBtn);

		// next scene: a tagged source and the option buttons start from the saved mute
		EngineHost.Reset();
		AudioClip[] tracks = { new AudioClip { name = "a", length = 1 }, new AudioClip { name = "b", length = 1 }, new AudioClip { name = "c", length = 1 } };
		GameObject player = EngineHost.BuildPrefab(() =>
		{
			GameObject go = new GameObject("Music");
			go.AddComponent<AudioSource>();
			go.AddComponent<AudioSourceExtras>();
			go.AddComponent<MusicControl>().m_music = (AudioClip[])tracks.Clone();
			return go;
		});
		MusicControl control = ((GameObject)Object.Instantiate(player)).GetComponent<MusicControl>();
		options = Ui.Add<OptionControls>("Options");
		musicBtn = Ui.Button<UIStateToggleBtn>("musicBtn", options, "OptionsMusicToggle");
		Ui.Button<UIStateToggleBtn>("soundBtn", options, "OptionsSoundToggle");
		Frames(1);
		Assert.Equal("Off", musicBtn.StateName);

		// the level starts the music at its invasion: each track once, in a shuffled order, silent while muted
		control.PlayNextTrack();
		List<string> played = new List<string>();
		for (int i = 0; i < 200 && played.Count < 4; i++)
		{
			if (played.Count == 0 || played[played.Count - 1] != control.audio.clip.name) played.Add(control.audio.clip.name);
			Assert.Equal(0f, control.audio.volume);
			Frames(1);
		}
		Assert.Equal(new[] { "a", "b", "c" }, played.GetRange(0, 3).OrderBy(n => n));
		Assert.Equal(played[0], played[3]);
	}
}
