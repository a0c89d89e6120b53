/*
 * Component added at runtime to a menu's GameObject that shows or hides the object according to
 * bool data-state values for its identifier. Init copies the identifier and passes the feature
 * types on when there are any.
 */
using ServicesAndManagers.FeatureManagement.DataObjects;
using Race_Hub_Scripts.Services;

public class UIMenuHandlerMenu : ControlWrapper
{
    private UIMenuHandlerMenu()
    {
        // Subscribing in the constructor means bool values can toggle visibility as soon as Init
        // sets the identifier.
        SubscribeToDataStateChange<bool>(UpdateControlWithBoolInternal);
    }

    public void Init(UIMenuHandlerMenuInfo menuInfo)
    {
        Identifier = menuInfo.identifier;
        var featureTypes = menuInfo.featureType.GetFeatureTypes();
        if (featureTypes.Count > 0)
            UpdateFeatureTypes(featureTypes);
    }


    private void UpdateControlWithBoolInternal(bool value)
    {
        // The object's active state follows the bool directly.
        gameObject.SetActive(value);
    }


    /// <summary>
    /// Test if the control is setup wrong and doesn't do anything. 
    /// </summary>
    /// <returns>True if no issues found</returns>
    protected override bool SelfTest()
    {
        bool isOk = true;
        // An identifier of None means no published value will reach this menu.
        if (Identifier == UIIdentifier.None)
        {
            ErrorInformer.AddErrorMessage(
                "UIMenuHandlerMenu Selftest: Menu identifier is NONE, this menu won't do anything.");
            isOk = false;
        }

        return isOk;
    }
}
