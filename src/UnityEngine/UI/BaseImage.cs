namespace UnityEngine.UI
{
    /// <summary>
    /// The image base the custom images draw on: a graphic with the sprite it shows.
    /// </summary>
    public class BaseImage : MaskableGraphic
    {
        public Sprite overrideSprite { get; set; }
    }
}
