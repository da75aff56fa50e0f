/*
 * Declares the callbacks a list view receives from its elements and category titles, and a
 * delegate carrying one integer index.
 */
namespace BrareBex.UIListView
{
    public delegate void UIListViewButtonIntegerDelegate(int index);

    public interface IUIListView
    {
        void ValueChangeCheck(UIListViewElement element);
        bool IsEditable();
        string GetLocalisationCategory();
        void CategorySelected(UIListViewTitleElement titleElement);
        void CategoryPointerEnter(UIListViewTitleElement titleElement);
        void CategoryPointerExit(UIListViewTitleElement titleElement);
        /// <summary>
        /// With params, callers may pass any number of ints; passing none gives an empty array.
        /// </summary>
        void IntButtonGroupPressed(int buttonGroup, params int[] value);
        void IntButtonGroupEnter(int buttonGroup, params int[] value);
        void IntButtonGroupExit(int buttonGroup, params int[] value);
    }
}
