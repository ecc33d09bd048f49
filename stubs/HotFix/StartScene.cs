// Stands in for the product's hot-fix assembly, whose script code is not here: the one script
// class that the "Start" scene's HotFixedObject would name.
namespace AIStudent
{
    public class StartScene : HotFixAbsClass
    {
        private HotFixedObject mHost;

        public override void Instantiate(HotFixedObject obj)
        {
            mHost = obj;
        }

        public override void Start()
        {
            LogUtils.LogWarning(StringUtils.LinkText("hot-fix started on ", mHost.name));
        }
    }
}
