using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Menu shown with optional SampleArgs; with no args the screen keeps the colour and label set
    /// in the prefab.
    /// </summary>
    public class SampleMenu : Menu<SampleMenu>
    {
        private SampleArgs m_MenuArgs;

        public class SampleArgs
        {
            //Allows us to pass on specific arguments when the menu is shown
            public Color color;
            public int number;
        }

        [SerializeField] private UnityEngine.UI.Image m_Background = default;

        [SerializeField] private UnityEngine.UI.Text m_Label = default;

        public static void Show(SampleArgs args = null)
        {
            //Opens the Menu.T and assign a menu arguments to be used later
            Open();
            // Open has already run Setup with no base args, so this assignment and the second
            // Setup call below are what apply the sample args.
            Instance.m_MenuArgs = args;

            // Pass the args to Setup the menu
            Instance.Setup();

            //Sets the menu's state to ready to show
            Instance.isReadyToShow = true;
        }

        protected override void Setup()
        {
            // Null args are allowed by Show, so Setup leaves the UI untouched instead of failing.
            if (m_MenuArgs == null)
                return;

            //Modifies the UI based on the passed MenuArgs
            Instance.m_Background.color = m_MenuArgs.color;
            Instance.m_Label.text = $"Got random number: {m_MenuArgs.number}\n and random color: {m_MenuArgs.color}";
        }

        public static void Hide()
        {
            //Closes the Menu.T
            Instance.isReadyToShow = false;
            Close();
        }
    }
}
