/*
 * One of a button pair that pages a Scrollbar forward or back by its handle size. It disables the
 * pressed button at the end of the range and re-enables the other one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation{

[RequireComponent(typeof(Button))]
public class ScrollbarIncrementer : MonoBehaviour
{
    public Scrollbar Target;
    public Button TheOtherButton;
    public float Step;

    public void Increment()
    {
        // Step is overwritten with the handle size on every call: size 0.25 at value 0.9 gives
        // 1.15, which is clamped to 1 and disables this button.
        Step = Target.size;

        if(Target == null || TheOtherButton == null)
        {
            throw new Exception("Setup ScrollbarIncrementer first!");
        }

        Target.value = Mathf.Clamp (Target.value + Step, 0, 1);
        GetComponent<Button>().interactable = Target.value != 1;
        TheOtherButton.interactable = true;
    }

    public void Decrement()
    {
        Step = Target.size;

        if(Target == null || TheOtherButton == null)
        {
            throw new Exception("Setup ScrollbarIncrementer first!");
        }
        Target.value = Mathf.Clamp (Target.value - Step, 0, 1);
        GetComponent<Button>().interactable = Target.value != 0;
        TheOtherButton.interactable = true;
    }
}
}
