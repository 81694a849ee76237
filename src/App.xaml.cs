namespace Quavilor.SecondScreen
{
}
