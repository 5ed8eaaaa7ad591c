/*
 * Links a tome object to its child bookGUI. It forwards doTome and read checks, and answers
 * bookGUI's parentName message with the second underscore-separated part of this object's name, so
 * tome_page2 gives page2.
 */
using UnityEngine;
using System;

public class bookGUIPedastal : MonoBehaviour
{
	private bookGUI bg;
	private void Start() {
		Component b = GetComponentInChildren(typeof(bookGUI));
		if(b) {
			bg = (bookGUI) b;
		}
	}
	
	public bool HasReadTome() {
		if(bg) {
			if(bg.hasBeenRead()) {
				return true;
			}
		}
		return false;
	}
	
	private void doTome() {
		if(bg) {
			bg.doTome();
		}
	}
	
	private void parentName() {
		string[] gotName = gameObject.name.Split('_');
		if(bg == null) {
			Component b = GetComponentInChildren(typeof(bookGUI));
			if(b) {
				bg = (bookGUI) b;
			}			
		}
		bg.setParentName(gotName[1]);
	}
}
