using System;
using System.Collections;
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using ServicesAndManagers.FeatureManagement.DataObjects;
using UI;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class ControlWrapperBase : MonoBehaviour
{
    protected abstract bool SelfTest();
    public abstract ControlWrapperInfo GetControlWrapperInfo();
    [SerializeField] private ControlFeatureInfoHandler _featureStates = new();
    [SerializeField, FormerlySerializedAs("DisableGameObjectOnFeatureDisabled")]
    public bool DisableGameObjectOnFeatureOrVisibilityDisabled;
    
    private CanvasGroup _canvasGroup;
    private ActionListWithT<bool> _featureSetupChangedActions = new();
    private ActionList _actionListAwake = new();
    private ActionList _actionListStart = new();
    private ActionList _actionListPostStart = new();
    private ActionList _actionListUpdate = new(removeActionOnRun:true);
    private ActionList _actionListLateUpdate = new(removeActionOnRun:true);
    private ActionList _actionListOnEnable = new();
    private ActionList _actionListOnDisable = new();
    private ActionListWithT<bool> _interactableStateChangedActions = new();
    private Dictionary<Type, ActionListWithT<object>> UIStateChangeActions = new();
    private bool startRun;
    private bool awakeRun;

    private int index = -1;

    public bool Initialized { get; private set; }

    public ControlWrapperBase()
    {
        SubscribeToUIBus();
    }

    private void Awake()
    {
        if (!this || !gameObject)
        {
            ErrorInformer.AddErrorWithTrace("ControlWrapper doesn't exist when trying to awake");
            return;
        }

        if (awakeRun) return;
        awakeRun = true;
        CreateCanvasGroupIfNoneExists();
        
        _actionListAwake.TryRunActions();
        _actionListAwake = null;

        _featureStates.AddFeatureSetupChangedAction(FeatureSetupChanged);
    }

    protected void AddAwakeAction(Action action)
    {
        if (_actionListAwake != null)
        {
            _actionListAwake.AddAction(action);
            return;
        }

        action.Invoke();
    }

    private void Start()
    {
        if(startRun) return;
        startRun = true;
        
        _actionListStart.TryRunActions();
        _actionListStart = null;

        Initialized = true;
        UIBus.GetCurrentDataStateWithAction(GetControlWrapperInfo(), (state) =>
        {
            if (!state.isDefaultState) 
                ApplyDataState(state);
        });

        PostReadyUtil.AddPostReadyAction(()=>
        {
            _actionListPostStart.TryRunActions();
            _actionListPostStart = null;
        });
        
        //Re-subscribe for cases when the wrapper is instantiated manually and not through the WrapperFactory
        SubscribeToUIBus();
    }

    protected void AddStartAction(Action action)
    {
        if (_actionListStart != null)
        {
            _actionListStart.AddAction(action);
            return;
        }

        action.Invoke();
    }

    protected void AddPostStartAction(Action action)
    {
        if (_actionListPostStart != null)
        {
            _actionListPostStart.AddAction(action);
            return;
        }

        action.Invoke();
    }

    private void Update()
    {
        _actionListUpdate.TryRunActions();
    }

    protected void AddUpdateAction(Action action)
    {
        _actionListUpdate.AddAction(action);
    }

    private void LateUpdate()
    {
        _actionListLateUpdate.TryRunActions();
    }

    protected void AddLateUpdateAction(Action action)
    {
        _actionListLateUpdate.AddAction(action);
    }

    private void OnEnable()
    {
        _actionListOnEnable.TryRunActions();
    }
    
    protected void AddOnEnableAction(Action action)
    {
        _actionListOnEnable.AddAction(action);
    }

    private void OnDisable()
    {
        _actionListOnDisable.TryRunActions();
    }
    
    protected  void AddOnDisableAction(Action action)
    {
        _actionListOnDisable.AddAction(action);
    }

    private void OnDestroy()
    {
        UnsubscribeFromUIBus();
        _featureStates.RemoveFeatureSetupChangedAction(FeatureSetupChanged);
    }

    public void UpdateControlWithValue<T>(T value, bool ignoreNullCheck = false)
    {
        if (UIDataStateSupportedTypes.ShouldSkipUIDataStateValue(value, ignoreNullCheck))
            return;

        AddLateUpdateAction(() =>
        {
            var valueType = typeof(T);
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
                RunUIStateChangeActions(value);
            else
                RunUIStateChangeActions(new List<T> {value});
        });
    }

    private void ApplyDataState(UIDataState state)
    {
        InteractableStateUpdated(state.GetInteractable(GetIndex()));

        state.RunActionWithAllStates(RunUIStateChangeActions<object>);
        SetVisibleState(state.GetVisible(GetIndex()));
    }

    public virtual bool Compare(ControlWrapperBase other)
    {
        return false;
    }

    public void UpdateWrapperWithStateChange(UIDataState state)
    {
        if (!Application.isPlaying || ApplicationQuitManager.IsQuitting || !this)
            return;

        ApplyDataState(state);
    }

    private void InteractableStateUpdated(bool interactable)
    {
        AddStartAction(() =>
        {
            if (!_canvasGroup)
            {
                ErrorInformer.AddErrorWithTrace("Tried to update interactable state, but there was no canvas group.");
                return;
            }

            var colliderFeature = _featureStates.GetFeatureEnabledState();
            
            if (_featureSetupChangedActions.Count == 0)
            {
                //if you are not using this normally, and the feature is simply disabled, just don't care about that now
                if (!DisableGameObjectOnFeatureOrVisibilityDisabled &&
                    !colliderFeature)
                {
                    SetInteractableState(false);
                    return;
                }

                if (colliderFeature) SetInteractableState(interactable);
            }
            else SetInteractableState(interactable);
        });
    }

    protected void SetInteractableState(bool state)
    {
        if (!_canvasGroup)
        {
            CreateCanvasGroupIfNoneExists();

            if (!_canvasGroup)
            {
                ErrorInformer.AddErrorWithTrace("Tried to set interactable state, but there was no canvas group.");
                return;
            }
        }

        _canvasGroup.interactable = state;
        _canvasGroup.blocksRaycasts = state;
        _interactableStateChangedActions.RunActions(state);
    }

    public bool GetInteractableState()
    {
        if (!_canvasGroup) return false;
        
        return _canvasGroup.interactable;
    }

    public void AddInteractableStateChangedAction(Action<bool> action)
    {
        _interactableStateChangedActions.AddAction(action);
    }

    private void SetVisibleState(bool? state)
    {
        AddStartAction(() =>
        {
            if (DisableGameObjectOnFeatureOrVisibilityDisabled)
                gameObject.SetActive(state is true);
            else
                _canvasGroup.alpha = state is true ? 1 : 0;
        });
    }

    private void SetGameObjectActive(bool state)
    {
        gameObject.SetActive(state);
    }

    private void SubscribeToUIBus()
    {
#if UNITY_EDITOR
        if (!Application.isPlaying) return;
#endif

        UIBus.SubscribeControlWrapperIfNotSubscribed(this);
    }

    private void UnsubscribeFromUIBus()
    {
#if UNITY_EDITOR
        if (!Application.isPlaying) return;
#endif
        UIBus.UnsubscribeControlWrapperIfSubscribed(this);
    }

    private void FeatureSetupChanged(bool featureEnabled)
    {
        //Dev has overriden this ControlWrapper's interaction handling and will handle it elsewhere
        if (_featureSetupChangedActions.Count > 0)
        {
            _featureSetupChangedActions.RunActions(featureEnabled);
            return;
        }

        if (DisableGameObjectOnFeatureOrVisibilityDisabled)
        {
            gameObject.SetActive(featureEnabled);
            return;
        }

        UIBus.GetCurrentDataStateWithAction(GetControlWrapperInfo(), state =>
        {
            SetInteractableState(state.GetInteractable(GetIndex()) && featureEnabled);
        });
    }
    
    public void UpdateFeatureTypes(List<ControlFeatureInfo> featureTypesNew, bool requireAllFeaturesToEnable = false)
    {
        if(featureTypesNew == null)
        {
            ErrorInformer.AddErrorWithTrace($"Attemped to add new feature type that was null. Returning.");
            return;
        }
        _featureStates.SetInfosAndRequiredAllFeaturesToEnable(featureTypesNew, requireAllFeaturesToEnable);
    }
    
    public bool GetFeatureEnabledState()
    {
        return _featureStates.GetFeatureEnabledState();
    }

    public void AddFeatureType(ControlFeatureInfo controlFeatureType)
    {
        _featureStates.AddInfo(controlFeatureType);
    }

    protected string GetPath()
    {
        if (!this)
            return "ThisNotInitializedOrNull";

        if (!transform)
            return "TransformNotInitializedOrNull";

        return ScenePathUtil.GetTransformScenePath(transform);
    }

    private void RunUIStateChangeActions<T>(T value)
    {
        if (!UIDataStateSupportedTypes.TryGetUIDataStateChangeType(value, out var valueType))
            return;

        if (!UIDataStateSupportedTypes.IsSupportedUIDataStateType(valueType))
        {
            ErrorInformer.AddErrorWithTrace(
                $"Attempted to run unsupported UI state change type: {valueType}");
            return;
        }

        if (UIStateChangeActions.TryGetValue(valueType, out var actionList))
            actionList.RunActions(value);
    }
    
    protected void SubscribeToDataStateChange<T>(Action<T> action)
    {
        var valueType = typeof(T);
        var typeIsList = valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>);
        var listValueType = typeIsList ? valueType : typeof(List<>).MakeGenericType(valueType);

        if (!UIDataStateSupportedTypes.IsSupportedUIDataStateType(listValueType))
        {
            ErrorInformer.AddErrorWithTrace(
                $"Attempted to add unsupported UI state change action type: {listValueType}");
            return;
        }

        if(!UIStateChangeActions.TryGetValue(listValueType, out var actionList))
        {
            actionList = new ActionListWithT<object>();
            UIStateChangeActions[listValueType] = actionList;
        }

        actionList.AddAction(obj => HandleDataStateChange(obj, action, typeIsList));
        
        UIBus.GetCurrentDataStateWithAction(GetControlWrapperInfo(), state =>
        {
            if (state.isDefaultState) return;

            ApplyDataState(state);
        });
    }

    private void HandleDataStateChange<T>(object obj, Action<T> action, bool typeIsList)
    {
        //Sanity
        if (obj is not IList list)
        {
            ErrorInformer.AddErrorWithTrace(
                    $"UI state change action received wrong value type. Expected: {typeof(T)}, actual: {obj?.GetType()}");
            return;
        }

        if (list.Count == 0)
            return;

        if (typeIsList)
            action((T) obj);
        else
            action((T) list[0]);
    }

    public void AddFeatureSetupChangedOverrideAction(Action<bool> action)
    {
        _featureSetupChangedActions.AddAction(action);

        FeatureSetupChanged(_featureStates.GetFeatureEnabledState());
    }

    private void CreateCanvasGroupIfNoneExists()
    {
        if (_canvasGroup)
            return;

        _canvasGroup = gameObject.GetComponent<CanvasGroup>();

        if (!_canvasGroup)
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
    }

    public int GetIndex()
    {
        return Mathf.Max(0, index);
    }

    public void SetIndex(int idx)
    {
        index = idx;
    }
}
