/*
 * Plain data holder for a cut scene's texts and voice-over key.
 */
namespace MatchSolitaire.ViewModel;

using View;

public sealed class CutSceneInfo
{
    public string HeaderText;
    public string MainText;
    public string ButtonText;
    public VoiceOverKey VoiceOverKey;
}
