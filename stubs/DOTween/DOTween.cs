// Stand-in for DOTween: the game's scripts import its namespace and call nothing in it. An empty
// namespace is not seen from another assembly, so this file is compiled into the game's own.
namespace DG.Tweening
{
}
