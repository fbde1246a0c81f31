/*
 * Common lifecycle for the application's views; Update takes an untyped object, and each
 * implementer checks its type and ignores anything else.
 */
namespace FenneRa
{
    public interface IGUIView
    {
        void Init();
        void Reset();
        void Update(object obj = null);
        void Reload();
        void Default();
        void Unselect();
    }
}
