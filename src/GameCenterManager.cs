/*
 * Declares an empty component singleton; any behaviour comes from its ComponentSingleton base.
 */
using UnityEngine;

public class GameCenterManager : ComponentSingleton<GameCenterManager>
{}
