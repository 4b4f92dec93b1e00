/*
 * Base that calls on_press on each new touch. Both the subscription on enable and each on_press
 * call go through GameHelper.wait_to_call instead of running inline.
 */
using UnityEngine;

public abstract class OnInputPressBase : MonoBehaviour
{
    public abstract void on_press();

    private void on_input_changed_listener(InputState previous, InputState current)
    {
        if (current == InputState.NewTouch)
        {
            GameHelper.wait_to_call(this,() =>
            {
                on_press();
            });
        }
    }

    private void OnEnable()
    {
        GameHelper.wait_to_call(this,() => 
        { 
            InputHandler.on_input_changed_event += on_input_changed_listener;
        });
    }

    private void OnDisable()
    {
        InputHandler.on_input_changed_event -= on_input_changed_listener;
    }
}
