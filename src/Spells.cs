using UnityEngine;

/// <summary>The platform spell: switched on and off with the others; its effect is not in this code.</summary>
public class PlatformSpell : MonoBehaviour {}

/// <summary>The heal spell: switched on and off with the others; its effect is not in this code.</summary>
public class HealSpell : MonoBehaviour {}

/// <summary>The jetpack spell: switched on and off with the others; its effect is not in this code.</summary>
public class JetpackSpell : MonoBehaviour {}

/// <summary>The mine spell: switched on and off with the others; its effect is not in this code.</summary>
public class MineSpell : MonoBehaviour {}

/// <summary>The fireball spell: switched on and off with the others; its effect is not in this code.</summary>
public class FireballSpell : MonoBehaviour {}
