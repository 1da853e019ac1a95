/// <summary>
/// Contract for an item that can be shown or hidden on request.
/// </summary>
interface IContentPileItem
{
    void UpdateVisibility(bool shouldShow);
}
