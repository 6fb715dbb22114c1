// Stand-in for the HintGeneratorJni namespace (a native hint generator binding): PlayView.2.cs imports it; the
// game uses the managed MatchSolitaire.ViewModel.HintGenerator, so nothing in it is called.
namespace HintGeneratorJni
{
    public static class HintGeneratorNamespace
    {
    }
}
