/*
 * Drives a 3D pedal model shown through a render-texture camera. It places the model at one of two
 * poses with matching scene lights, poses each pedal's animation at a given travel, and shifts the
 * model holder and its shadow depending on whether the current pedal reports a clutch. A UIBus
 * data-state subscription on PedalMenuShowroom picks the pose, and Update polls
 * MediatorPedalsMaster.CurrentPedal for clutch changes. After each visual change it starts
 * RTT3DCameraUtil.Render1Frame.
 */
using Optimization;
using UnityEngine;


public class ModelHandlerPedals : MonoBehaviour {
  
  public Transform baseTransform;
  public Transform fixedTransform;
  
  public Transform pedal3DRenderHolderTransform;
  public Transform pedalModelTransform;
  
  public Transform PedalModelHolderTransform;
  public Transform PedalModelHolderTransformIfNoClutch;
  /// <summary>
  /// Used as storage rather than as a pose: Start copies the holder's starting position into it so
  /// that a clutch reconnect can move the holder back there.
  /// </summary>
  public Transform pedalModelHolderDefaultPosition;
  
  public Animation clutchAnimation;
  public Animation brakeAnimation;
  public Animation speederAnimation;
  
  public GameObject clutchModel;
  public GameObject shadowBlobDefault;
  public GameObject shadowBlobNoClutch;

  public GameObject sceneLightBase;
  public GameObject sceneLightFixed;

  public ReflectionProbe baseLighting;
  public ReflectionProbe fixedLighting;
  
  //TEST SETTINGS
  public float test;
  /// <summary>
  /// When set, Update sweeps all three pedals back and forth through their animation range using
  /// the test value.
  /// </summary>
  public bool enableTest;
  public bool testDirection = true;

  /// <summary>
  /// Mirrors the last applied clutch state and starts true to match the default model layout;
  /// CheckClutchEnabled only redraws when the pedal's value differs from it.
  /// </summary>
  private bool clutchEnabled = true;
  private bool firstRun = true; // The first run = OnEnable will set model clutch active
  private void Start() {
    // Must run before CheckIfClutchExists, which may move the holder to the no-clutch position.
    pedalModelHolderDefaultPosition.position = PedalModelHolderTransform.position;
    CheckIfClutchExists();
    UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.PedalMenuShowroom), (UIDataState dataState) => {
      // A true state shows the base pose with its light; false shows the fixed pose.
      if (dataState.GetState<bool>()) {
        MoveToBaseTransform();
      }
      else {
        MoveToFixedTransform();
      }
    });
  }

  public void MoveToBaseTransform()
  {
    PedalModelSetActive(true);
    pedalModelTransform.position = baseTransform.position;
    pedalModelTransform.rotation = baseTransform.rotation;
    
    sceneLightBase.SetActive(true);
    sceneLightFixed.SetActive(false);
  }

  public void MoveToFixedTransform() {
    PedalModelSetActive(true);
    pedalModelTransform.position = fixedTransform.position;
    pedalModelTransform.rotation = fixedTransform.rotation;
    
    sceneLightBase.SetActive(false);
    sceneLightFixed.SetActive(true);
  }

  public void PedalModelSetActive(bool state)
  {
    // Does nothing, not even the frame render, while the pedal model or the render holder is
    // inactive in itself; activeSelf ignores the parents. It toggles the holder, not the model.
    if (!pedalModelTransform.gameObject.activeSelf || !pedal3DRenderHolderTransform.gameObject.activeSelf)
    {
      return;
    }

    StartCoroutine(RTT3DCameraUtil.Render1Frame());
    PedalModelHolderTransform.gameObject.SetActive(state);
  }
  
  /// <summary>
  /// Sets the animation "progress" of the pedal models
  /// </summary>
  /// <param name="scale">0-1 value</param>
  public void SetPedalAnimationScale(float scale ,PedalPin pedalPin) {
    // An unlisted pin changes no animation but still triggers a frame render.
    switch (pedalPin) {
      case PedalPin.Throttle:
        SetThrottleAnimationScale(scale);
        break;
      case PedalPin.Brake:
        SetBrakeAnimationScale(scale);
        break;
      case PedalPin.Clutch:
        SetClutchAnimationScale(scale);
        break;
    }
    StartCoroutine(RTT3DCameraUtil.Render1Frame());

  }

  private void OnEnable() {
    // Unity calls OnEnable before Start on the first enable, so skipping it here keeps the holder
    // from moving before Start has recorded its default position.
    if (firstRun) {
      firstRun = false;
      return;
    }

    CheckIfClutchExists();
  }


  private void CheckIfClutchExists() {
    if (MediatorPedalsMaster.CurrentPedal == null) {
      return;
    }
    
    ClutchModelEnabled(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
  }

  private void SetClutchAnimationScale(float scale) {
    // Clamps to 0..1, so 1.3 becomes 1 and -0.2 becomes 0.
    if (scale > 1) {
      scale = 1f;
    }
    else if (scale < 0) {
      scale = 0;
    }

    // Setting normalizedTime with speed zero freezes every state at that point of its clip, so
    // Play shows a static pose at the requested travel instead of running the animation.
    foreach (AnimationState state in clutchAnimation) {
      state.normalizedTime = scale;
      state.speed = 0f;
    }

    clutchAnimation.Play();
  }

  private void SetBrakeAnimationScale(float scale) {
    if (scale > 1) {
      scale = 1f;
    }
    else if (scale < 0) {
      scale = 0;
    }

    foreach (AnimationState state in brakeAnimation) {
      state.normalizedTime = scale;
      state.speed = 0f;
    }

    brakeAnimation.Play();
  }
  
  private void SetThrottleAnimationScale(float scale) {
    if (scale > 1) {
      scale = 1f;
    }
    else if (scale < 0) {
      scale = 0;
    }

    foreach (AnimationState state in speederAnimation) {
      state.normalizedTime = scale;
      state.speed = 0f;
    }

    speederAnimation.Play();
  }

  private void PedalAnimationScaleTesting() {
    if (testDirection) {
      // Moves 0.01 per frame and flips direction once the value passes 1 or drops below 0, so it
      // can overshoot by one step; the setters clamp that back into range.
      test += 0.01f;
    }
    else {
      test -= 0.01f;
    }

    if (test > 1.0f) {
      testDirection = !testDirection;
    }
    else if (test < 0.0f) {
      testDirection = !testDirection;
    }

    SetClutchAnimationScale(test);
    SetBrakeAnimationScale(test);
    SetThrottleAnimationScale(test);
  }

  private void Update() {
    if (enableTest) {
      PedalAnimationScaleTesting();
    }

    // Runs every frame, so a clutch that is connected or removed while this view is open is
    // reflected without re-enabling the object.
    CheckClutchEnabled();

  }

  private void CheckClutchEnabled() {
    if (MediatorPedalsMaster.CurrentPedal == null) {
      return;
    }

    if (clutchEnabled != MediatorPedalsMaster.CurrentPedal.ClutchConnected) {
      clutchEnabled = MediatorPedalsMaster.CurrentPedal.ClutchConnected;
      ClutchModelEnabled(clutchEnabled);
    }
  }

  private void ClutchModelEnabled(bool state) {
    if (state) {
      // With a clutch the holder returns to the position recorded at Start; without one it moves
      // to the alternate anchor, and the alternate shadow blob replaces the default one.
      PedalModelHolderTransform.position = pedalModelHolderDefaultPosition.position;
      
      clutchModel.SetActive(true);
      
      shadowBlobDefault.SetActive(true);
      shadowBlobNoClutch.SetActive(false);
    }
    else {
      PedalModelHolderTransform.position = PedalModelHolderTransformIfNoClutch.position;
      
      clutchModel.SetActive(false);
      
      shadowBlobDefault.SetActive(false);
      shadowBlobNoClutch.SetActive(true);
    }
    
    StartCoroutine(RTT3DCameraUtil.Render1Frame());

  }
}
