// What the zoom buttons and keys are doing.
public enum ZoomType
{
    None,
    ZoomIn,
    ZoomOut
}
