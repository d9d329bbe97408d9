/*
 * Wraps a sonar result shown on a grid cell. It is a plain class, not a component. Init
 * instantiates the grid view's generic cell-attachment prefab on the top layer and sets it up with
 * regular and small sonar peg sprites. All later calls pass visibility, text, hit-testing,
 * placement and layout on to that UIGridCellAttachment. UICellView writes the count of nearby
 * intact compartments into it through SetText.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class UIGridSonarAttachment : Grid.IGridCellAttachment
    {
        protected UIGridView                    m_GridView;
        protected Data.Coord                    m_Location;
        protected Grid.GridAttachmentType       m_AttachmentType;
        protected UIGridCellAttachment          m_Attachment;

        public UIGridCellAttachment cellAttachment  { get { return m_Attachment; } }
        public Data.Coord location                  { get { return m_Location; } }
        public Grid.IGridView gridView              { get { return m_GridView; } }
        public Grid.GridAttachmentType attachmentType { get { return m_AttachmentType; } }
        public bool isVisible                       { get { return m_Attachment.isVisible; } }
        public string text                          { get { return m_Attachment.text; } }

        public void Init(UIGridView gridView, Grid.GridAttachmentType type, Data.Coord location)
        {
            m_GridView          = gridView;
            m_Location          = location;
            m_AttachmentType    = type;
            // Uses Object.Instantiate because this class has no game object of its own.
            Transform tf        = Object.Instantiate(m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer);
            m_Attachment        = tf.GetComponent<UIGridCellAttachment>();

            Sprite regularPeg = UI.ResourceManager.LoadGridAttachment("PegSonar", "ingame");
            var smallPeg = UI.ResourceManager.LoadGridAttachment("PegSonarSmall", "ingame");
            // Both peg sprites are handed over so the attachment has a regular and a small
            // version; the regular one is shown at first.
            m_Attachment.Init(gridView, type, location, Color.white, regularPeg, smallPeg);
            m_Attachment.SetImage(regularPeg);
            m_Attachment.SetColour(Color.white);
            m_Attachment.SetLocation(location);
        }

        public void SetText(string text)
        {
            m_Attachment.SetText(text);
        }

        /// <summary>
        /// Unregisters the wrapper and destroys only the prefab instance, which is the only scene
        /// object it owns.
        /// </summary>
        public void Deactivate()
        {
            m_GridView.UnregisterAttachment(this);
            Object.Destroy(m_Attachment.gameObject);
        }

        public bool Contains(Vector2 worldPosition)
        {
            return m_Attachment.Contains(worldPosition);
        }

        /// <summary>
        /// Moves both the wrapper's own location and the attachment's before laying out again.
        /// </summary>
        public void SetLocation(Data.Coord location)
        {
            m_Location = location;
            m_Attachment.SetLocation(location);

            UpdateLayout();
        }

        public void SetVisible(bool visible)
        {
            m_Attachment.SetVisible(visible);
        }

        /// <summary>
        /// The layout is updated before the attachment is activated.
        /// </summary>
        public void Activate()
        {
            UpdateLayout();
            m_Attachment.Activate();
        }

        public void UpdateLayout()
        {
            m_Attachment.UpdateLayout();
        }
    }
}
