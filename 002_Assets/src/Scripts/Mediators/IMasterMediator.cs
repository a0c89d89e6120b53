namespace Mediators
{
    //A master mediator of a menu: owns the sub panel mediators of its panel and tells them when they show or hide
    public interface IMasterMediator
    {
        void OnPanelEnable();
        void OnPanelDisable();
        void OnSubPanelEnable(UnityEngine.GameObject subPanel);
        void OnSubPanelDisable(UnityEngine.GameObject subPanel);
    }
}
