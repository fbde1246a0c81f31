/*
 * Lets other code drive the main window: the status message, saved or unsaved state, disabling the
 * GUI, and filling the list and basic property views. Button enablement comes in two forms, either
 * explicit flags or derived from a given node.
 */
namespace FenneRa
{
    public interface IMainWindow
    {
        void ShowStatusMessage(string message);
        void NotifyProjectSaved();
        void NotifyProjectUnsaved();
        void NotifyNoProject();
        void EnableSaveButtons();
        void DisableGUI();
        void EnableNodeButtons(bool channel, bool device, bool telegram, bool obj, bool remove);
        void EnableNodeButtons(BaseNode node);
        void EnableEditMenuButtons(BaseNode node);
        void EnableEditMenuButtons(bool cut, bool copy, bool paste);
        void EnableProjectMenuButtons(BaseNode node);
        void ResetGUI();
        void DisplayCopiedNode(BaseNode node);
        void SetListViewContent(BranchNode node);
        void SetBasicPropertyViewContent(BranchNode node);
        void ClearBasicPropertyViewContent();
    }
}
