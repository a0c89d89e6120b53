/*
 * Polls a list of device inputs every frame and averages them, optionally inverts and remaps the
 * result, and passes it to a subclass through InputUpdated. Start calls Setup once, and Update
 * calls GetInput on every frame after that. Subclasses override Setup to capture their starting
 * state and InputUpdated to apply the value to a transform. The base InputUpdated only reports an
 * error.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UI;
using UnityEngine;

/// <summary>
///  Very bare bones base element input with only the input list and inversion.
/// </summary>
public class DisplayLayoutElementDeviceInputBase : MonoBehaviour
{
    [SearchableEnum] [SerializeField] protected List<DeviceInputType> inputs;
    protected bool overrideElementData;


    private float currentInputCombined;
    [SerializeField] protected bool InvertInput;
    [SerializeField] private bool customizeInputRange;
    [ConditionalField(nameof(customizeInputRange))] [SerializeField]
    private float inputRangeMin = 0f;
    [ConditionalField(nameof(customizeInputRange))] [SerializeField]
    private float inputRangeMax = 1f;
    
    private void Start()
    {
        Setup();
    }

    private void Update()
    {
        GetInput();
    }

    private void GetInput()
    {
        // With no inputs selected, the error is reported on every frame, and 0 is still passed on
        // so the subclass keeps receiving a value.
        if (inputs.Count == 0)
        {
            ErrorInformer.AddErrorWithTrace("There are no inputs selected for this display layout!!");
            InputUpdated(0);
            return;
        }

        currentInputCombined = 0;
        foreach (var input in inputs)
        {
            currentInputCombined += DeviceInputService.GetDeviceInput(input, -1, UI.WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON);
        }

        // Averages the inputs. For example, two inputs reading 0.2 and 0.6 give 0.4.
        currentInputCombined /= inputs.Count;

        if (InvertInput)
        {
            // Inversion is applied to the averaged value, so the 0.4 above becomes 0.6.
            currentInputCombined = 1 - currentInputCombined;
        }

        if (customizeInputRange)
        {
            // The range remap runs after inversion, so inputRangeMin and inputRangeMax apply to
            // the already inverted value.
            currentInputCombined = NormalizationUtil.GetNormalizedValue(currentInputCombined, inputRangeMin, inputRangeMax);
        }

        InputUpdated(currentInputCombined);
    }

    protected virtual void InputUpdated(float input)
    {
        ErrorInformer.AddErrorWithTrace("Base input updated implementation called. Did you forget to override?");
    }

    protected virtual void Setup()
    {
    }

    public void OverrideTest(bool enable)
    {
        overrideElementData = enable;
    }

    /// <summary>
    /// Subclasses can override this to support tinting; the base version only logs a warning.
    /// </summary>
    public virtual void SetColor(Color color)
    {
        Debug.LogWarning("Display Layout Element - attempted to set color, but this element has no SetColor implementation.");
    }
}
