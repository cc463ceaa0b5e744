/*
 * Holds a list of radio buttons. It can select one by type, which deselects every other button, or
 * by index, which deselects only the button at the previously chosen index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Xsolla
{
    public class RadioGroupController : MonoBehaviour {
        public List<RadioButton> radioButtons;
        /// <summary>
        /// Starts at 0, so the first index selection also deselects button 0.
        /// </summary>
        private int prevSelected;

        public RadioGroupController()
        {
            this.radioButtons = new List<RadioButton>();
        }

        public void AddButton(RadioButton rb)
        {
            rb.Deselect();
            this.radioButtons.Add(rb);
        }

        public void SetButtons(List<GameObject> objects)
        {
            foreach (GameObject obj in objects)
                this.radioButtons.Add(obj.GetComponent<RadioButton>());
        }

        public void UnselectAll()
        {
            this.radioButtons.ForEach(item => item.Deselect());
        }

        public void SelectItem(RadioButton.RadioType pType)
        {
            this.radioButtons.ForEach(item =>
            {
                if (item.getType() != pType)
                    item.Deselect();
                else item.Select();
            });
        }

        public void SelectItem(int pPosition)
        {
            // Only the last index chosen here is deselected; selections made by type are not
            // tracked.
            if (prevSelected >= 0)
                this.radioButtons[this.prevSelected].Deselect();
            this.radioButtons[pPosition].Select();
            this.prevSelected = pPosition;
        }

    }
}
