/*
 * Pressing the linked button opens the shop booth through ShowShopBooth.
 */
using UnityEngine;

public class Shop : MonoBehaviour {
  public ButtonTrigger button;
  public ShopBooth shopBooth;

  void Awake() {
    button.mOnPressButton = OnPressButton;
  }

  public void OnPressButton() {
    shopBooth.ShowShopBooth();
  }
}
