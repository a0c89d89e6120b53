/*
 * Keeps exactly one of two dev playground objects active and makes a set of menu buttons report
 * their own names to a test label. OnEnable shows the first playground every time the component is
 * enabled. Start then subscribes the two mode identifiers on UIBus, so any interaction from any
 * handler type flips the pair. Each listed menu button, when pressed, publishes "<identifier>
 * Pressed" as a string value to the label-test identifier.
 */
using UnityEngine;

public class DevPlaygroundSwitcher : MonoBehaviour
{
    [SerializeField] private GameObject Gen1DevPlayground;
    [SerializeField] private GameObject Gen2DevPlayground;
    

    private void OnEnable()
    {
        // Runs on every enable, so re-enabling the component undoes an earlier switch to Gen2.
        SwitchToGen2(false);
    }

    private void Start()
    {
        UIBus.SubscribeToUserInteraction(() => SwitchToGen2(true), UIIdentifier.DevPlaygroundGen2Mode, UIHandlerInteraction.All, UIHandlerType.All);
        UIBus.SubscribeToUserInteraction(() => SwitchToGen2(false), UIIdentifier.DevPlaygroundGen1Mode, UIHandlerInteraction.All, UIHandlerType.All);
        SetupButtonSubscriptions();
    }



    private void SwitchToGen2(bool switchToGen2)
    {
        // Both fields must be assigned in the inspector; the two calls use opposite flags, so
        // exactly one playground is visible.
        Gen1DevPlayground.SetActive(!switchToGen2);
        Gen2DevPlayground.SetActive(switchToGen2);
    }

    private void SetupButtonSubscriptions()
    {
        SetupButtonSubscription(UIIdentifier.DevPlaygroundMenuButtonDebug);
        SetupButtonSubscription(UIIdentifier.DevPlaygroundMenuButtonCalibrate);
        SetupButtonSubscription(UIIdentifier.DevPlaygroundMenuButtonLorem);
        SetupButtonSubscription(UIIdentifier.DevPlaygroundMenuButtonTextDebug);
        SetupButtonSubscription(UIIdentifier.DevPlaygroundMenuButtonTextCalibrate);
        SetupButtonSubscription(UIIdentifier.DevPlaygroundMenuButtonTextLorem);
        
    }

    private void SetupButtonSubscription(UIIdentifier identifier)
    {
        // The identifier is captured per call, so each lambda reports its own button; the debug
        // button, for example, publishes "DevPlaygroundMenuButtonDebug Pressed". Only Press
        // interactions from Button handlers trigger it.
        UIBus.SubscribeToUserInteraction(()=>ButtonPress(UIIdentifier.DevPlaygroundMenuButtonLabelTest, identifier.ToString() + " Pressed"), identifier, UIHandlerInteraction.Press, UIHandlerType.Button);
    }

    private void ButtonPress(UIIdentifier identifier, string buttonPressString)
    {
        UIBus.PublishControlValue(identifier, buttonPressString, UIHandlerType.stringInput);
    }


}
