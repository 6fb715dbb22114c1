// Stand-in for the DorviNor.Attribution namespace (an attribution SDK binding): PlayView.8.cs imports it; nothing
// in it is called.
namespace DorviNor.Attribution
{
    public static class AttributionNamespace
    {
    }
}
