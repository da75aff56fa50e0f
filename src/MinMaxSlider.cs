/*
 * Unity property attribute holding a float range that is fixed at construction.
 */
using UnityEngine;
 
public class MinMaxSlider : PropertyAttribute {
	public readonly float max;
	public readonly float min;
	
	public MinMaxSlider (float min, float max){
		this.min = min;
		this.max = max;
	}
}
