using System.Collections.Generic;
using UnityEngine;

//это прототип спелла, с аудио-визуальыми настройками. Устанавливается на префабе спелла
public class SpellPrefabConfig : MonoBehaviour
{
	public List<string> AttackAnimations;
    public List<string> CastAnimations;
    public Texture2D Icon;
	//ключ спелла для чтения конфигурации
	public SpellKind SpellKind;

    public SoundPool attackSound;
}
