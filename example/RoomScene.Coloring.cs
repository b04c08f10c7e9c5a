using System;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The room's colouring part: the selection manager, and the window the library's Farbe tab
    /// opens, with its two views: the list of objects picked in the room, and the colouring view
    /// (a row per object, part and part group, the "colour all" field, the shared colour picker).
    /// </summary>
    public partial class RoomScene
    {
        public UIColoringObjSelectionMenu ColoringMenu;

        void BuildColoring()
        {
            Thing("ColoringManager", Root.transform, Vector3.zero).AddComponent<ColoringObjSelectionManager>();
            ColoringMenu = Add<UIColoringObjSelectionMenu>("ColoringObjSelectionMenu", Canvas);
            Transform selection = Node("ObjectSelection", ColoringMenu.transform).transform;
            Set(ColoringMenu, "objectSelectionCanvasGroup", selection.gameObject.AddComponent<CanvasGroup>());
            Text("Title", selection, "Objekte auswählen");
            Text("Hint", selection, "Klicke im Raum die Objekte an, die du einfärben möchtest.");
            Set(ColoringMenu, "itemContentArea", Node("Items", selection));
            Set(ColoringMenu, "itemCount", Text("ItemCount", selection, "Anzahl: 0"));
            // An entry's image shows only while it is selected.
            Button item = Button("ItemButton", Prefabs, "");
            item.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            Set(ColoringMenu, "itemButtonPrefab", item.gameObject);
            Set(ColoringMenu, "clearSelectionButton", Button("ClearSelectionButton", selection, "Auswahl leeren"));
            Set(ColoringMenu, "deleteEntryButton", Button("DeleteEntryButton", selection, "Eintrag entfernen"));
            Set(ColoringMenu, "finishSelectionButton", Button("FinishSelectionButton", selection, "Weiter zum Einfärben"));

            var coloring = Add<ColoringUIManager>("ColoringView", ColoringMenu.transform);
            var view = coloring.gameObject.AddComponent<CanvasGroup>();
            Set(ColoringMenu, "coloringMenu", coloring.gameObject);
            Set(ColoringMenu, "coloringMenuCanvasGroup", view);
            Set(coloring, "canvasGroup", view);
            Text("Title", coloring.transform, "Einfärben");
            Transform all = Node("ColorAllOption", coloring.transform).transform;
            Text("Label", all, "Alle Objekte");
            Set(coloring, "colorAllOptionField", all.gameObject);
            Set(coloring, "countText", Text("Count", all, ""));
            Set(coloring, "colorPickerButton", Button("ColorAllButton", all, "Farbe wählen"));
            Set(coloring, "colorPicker", BuildColorPicker(all));
            Set(coloring, "contentArea", (RectTransform)Node("Rows", coloring.transform).transform);
            Set(coloring, "separatorLine", Add<Image>("SeparatorLine", Prefabs).gameObject);
            Set(coloring, "ColorableObjectPrefab", Row<UIColorableObject>("ColorableObjectRow", "objectNameText", true, r => r.ResetColor).gameObject);
            Set(coloring, "ColorablePartPrefab", Row<UIColorablePart>("ColorablePartRow", "partNameText", false, r => r.ResetColor).gameObject);
            Set(coloring, "ColorablePartCollectionPrefab", Row<UIColorablePartCollection>("ColorablePartCollectionRow", "categoryNameText", true, r => r.ResetColor).gameObject);
            Set(coloring, "backButton", Button("BackButton", coloring.transform, "Zurück"));
            Set(coloring, "resetAllButton", Button("ResetAllButton", coloring.transform, "Alle zurücksetzen"));
            Set(coloring, "finishButton", Button("FinishColoringButton", coloring.transform, "Fertig"));
        }

        /// <summary>The shared picker: the preset colours of the ColorVariants asset as buttons.</summary>
        GameObject BuildColorPicker(Transform parent)
        {
            var picker = Add<ColorPicker>("ColorPicker", parent);
            Set(picker, "colorVariants", Resources.Load<ColorVariants>("ColorVariants"));
            Set(picker, "colorButtonArea", Node("Colors", picker.transform).transform);
            Set(picker, "colorButtonPrefab", Button("ColorButton", Prefabs, ""));
            return picker.gameObject;
        }

        /// <summary>
        /// A row prefab: its name label, the picker and reset buttons (the reset wired to the row's
        /// ResetColor in the inspector) and, for rows that own others, the detail toggle with its arrows.
        /// </summary>
        T Row<T>(string name, string nameField, bool detailed, Func<T, UnityAction> resetColor) where T : UIColorableItem
        {
            T row = Add<T>(name, Prefabs);
            Set(row, nameField, Text("Name", row.transform, ""));
            Set(row, "colorPickerButton", Button("ColorPickerButton", row.transform, "Farbe"));
            Button reset = Button("ResetButton", row.transform, "Zurücksetzen");
            Set(row, "resetButton", reset);
            UnityEventTools.AddPersistentListener(reset.onClick, resetColor(row));
            if (detailed)
            {
                Set(row, "detailedViewButton", Button("DetailedViewButton", row.transform, "Teile"));
                GameObject up = Text("DetailUpArrow", row.transform, "▲").gameObject;
                up.SetActive(false);
                Set(row, "detailUpArrow", up);
                Set(row, "detailDownArrow", Text("DetailDownArrow", row.transform, "▼").gameObject);
            }
            if (row is UIColorableObject)
            {
                Set(row, "content", Node("Content", row.transform).transform);
            }
            return row;
        }
    }
}
