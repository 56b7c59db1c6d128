using Zenject;

/// <summary>
/// Binds the gameplay scene: its signals, input, blessing and application controllers, the
/// location's completion, and the scene's camera and player.
/// </summary>
public class GameplayInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        SignalBusInstaller.Install(Container);
        Container.DeclareSignal<GameplaySignals.BlessingChannelingStart>();
        Container.DeclareSignal<GameplaySignals.BlessingChannelingEnd>();
        Container.DeclareSignal<GameplaySignals.BlessingChannelingChange>();
        Container.DeclareSignal<GameplaySignals.BlessingChannelingCompleted>();
        Container.DeclareSignal<GameplaySignals.LocationCompleted>();
        Container.DeclareSignal<GameplaySignals.GameOverWin>();
        Container.DeclareSignal<GameplaySignals.GameOverLose>();
        Container.DeclareSignal<GameplaySignals.PlayClicked>();

        Container.BindInterfacesAndSelfTo<InputController>().AsSingle();
        Container.BindInterfacesAndSelfTo<BlessingController>().AsSingle();
        Container.BindInterfacesAndSelfTo<ApplicationInput>().AsSingle();
        Container.BindInterfacesAndSelfTo<LocationController>().AsSingle();

        Container.Bind<CameraController>().FromComponentInHierarchy().AsSingle();
        Container.Bind<PlayerController>().FromComponentInHierarchy().AsSingle();
    }
}
