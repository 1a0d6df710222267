// A music source that the settings and the race music can fade, stop and switch off.
public interface IMusicPlayer
{
	float volume { get; set; }
	bool IsPlaying();
	void Stop();
	void SetDisabled(bool disabled);
}
