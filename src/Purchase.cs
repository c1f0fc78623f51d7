/*
 * Wraps the Unibill billing events behind a small set of callbacks. Init stores the caller's
 * callbacks, subscribes to the ready, restore and purchase events, and only then initialises the
 * biller, so the handlers exist before any event fires. Failed and deferred purchases both report
 * through the purchased callback with a null item and receipt. OnDestroy removes each subscription
 * that Init added.
 */
using UnityEngine;
using Unibill;

public class Purchase : MonoBehaviour {
  public delegate void OnReadyCallback( PurchasableItem[] items );
  public delegate void OnReadyErrorCallback();

  public delegate void OnPurchasedCallback( PurchasableItem item, string receipt );
  public delegate void OnPurchaseCompleteCallback( PurchasableItem item );
  public delegate void OnRestoreCallback( bool success );

  OnReadyCallback on_ready;
  OnPurchasedCallback on_purchased;
  OnPurchaseCompleteCallback on_purchasecomplete;
  OnReadyErrorCallback on_readyerror;
  OnRestoreCallback on_restored;

  /// <summary>
  /// Shared by all instances, and a critical error until the biller reports readiness.
  /// </summary>
  static UnibillState last_state = UnibillState.CRITICAL_ERROR;

  public void Init( OnReadyCallback on_ready_callback, OnReadyErrorCallback on_readyerror_callback, OnPurchasedCallback on_purchased_callback, OnPurchaseCompleteCallback on_purchasecomplete_callback ) {
    on_ready = on_ready_callback;
    on_purchased = on_purchased_callback;
    on_purchasecomplete = on_purchasecomplete_callback;
    on_readyerror = on_readyerror_callback;

    Unibiller.onBillerReady += this.onBillerReady;
    Unibiller.onBillerReadyError += this.onBillerReadyError;
    Unibiller.onTransactionsRestored += this.onTransactionsRestored;

    Unibiller.onPurchaseFailed += this.onFailed;
    Unibiller.onPurchaseCompleteEvent += this.onPurchased;
    Unibiller.onPurchaseDeferred += this.onDeferred;
    Unibiller.onPurchaseComplete += this.onPurchaseComplete;

    Unibiller.Initialise();
  }

  public void Buy( string id ) {
    Unibiller.initiatePurchase( Unibiller.GetPurchasableItemById( id ), string.Empty );
  }

  void OnDestroy() {
    Unibiller.onBillerReady -= this.onBillerReady;
    Unibiller.onTransactionsRestored -= this.onTransactionsRestored;

    Unibiller.onPurchaseFailed -= this.onFailed;
    Unibiller.onPurchaseCompleteEvent -= this.onPurchased;
    Unibiller.onPurchaseDeferred -= this.onDeferred;
    Unibiller.onPurchaseComplete -= this.onPurchaseComplete;
    Unibiller.onBillerReadyError -= this.onBillerReadyError;
  }

  void onBillerReady( UnibillState state ) {
    last_state = state;
    Debug.Log( "onBillerReady:" + state );
    // Items are logged for any state but a critical error, yet on_ready receives the item list
    // only on full success and null otherwise.
    if (state != UnibillState.CRITICAL_ERROR) {
      Debug.Log( "Available items:" );
      foreach (PurchasableItem item in Unibiller.AllPurchasableItems) {
        if (item.AvailableToPurchase) {
          Debug.Log( string.Join( " - ",
            new string[] { item.localizedTitle,
              item.localizedDescription,
              item.isoCurrencySymbol,
              item.priceInLocalCurrency.ToString(),
              item.localizedPriceString } ));
        }
      }
    }

    if (on_ready != null) {
      if (state==UnibillState.SUCCESS) {
        on_ready( Unibiller.AllPurchasableItems );
      } else {
        on_ready( null );
      }
    }
  }

  void onBillerReadyError()
  {
    if( on_readyerror != null ) on_readyerror();
  }

  /// <summary>
  /// The callback is kept for a single restore result and cleared once it fires.
  /// </summary>
  public void Restore( OnRestoreCallback on_restored_callback ) {
    on_restored = on_restored_callback;
    Unibiller.restoreTransactions();
  }

  void onTransactionsRestored( bool success ) {
    Debug.Log( "Transactions restored." );
    if( on_restored != null ) on_restored( success );
    on_restored = null;
  }

  /// <summary>
  /// Handles the completion event that carries the receipt and forwards the item and receipt to the
  /// purchased callback.
  /// </summary>
  void onPurchased( PurchaseEvent e ) {
    Debug.Log( "Purchase OK: " + e.PurchasedItem.Id );
    Debug.Log( string.Format( "{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount( e.PurchasedItem ) ) );
    if( on_purchased != null ) on_purchased( e.PurchasedItem, e.Receipt );
  }

  void onPurchaseComplete( PurchasableItem item ) {
    Debug.Log( "Purchase Complete: " + item.Id );
    Debug.Log( string.Format( "{0} has Completed purchased {1} times.", item.name, Unibiller.GetPurchaseCount( item ) ) );
    if( on_purchasecomplete != null ) on_purchasecomplete( item );
  }

  void onDeferred( PurchasableItem item ) {
    Debug.Log( "Purchase deferred blud: " + item.Id );
    // A null item and receipt tell the caller the purchase did not complete.
    if( on_purchased != null ) on_purchased( null, null );
  }

  void onFailed( PurchaseFailedEvent e ) {
    Debug.Log( "Purchase failed: " + e.PurchasedItem.Id );
    Debug.Log( e.Reason );
    if( on_purchased != null ) on_purchased( null, null );
  }
}
