/*
 * Builds composite NGUI layouts in code. Each XLayout is a widget that keeps the widgets added to
 * it (labels, sprites, buttons, styled widgets and nested XLayouts) in m_children, in the order
 * they were added, and Layout then sizes and places them along one axis. Style values come from a
 * JsonTree CSS; each lookup tries this layout's own tag first, then the nearest parent XLayout,
 * then the "default" CSS. Callers chain the Add methods, which return this, and call Layout on the
 * root when done; Layout recurses into nested layouts first, so their sizes are known before the
 * parent measures them. The reward and cost helpers add one horizontal row per entry, and the cost
 * helpers also report whether the main actor can pay.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 组合widgets
/// 
/// 目前仅用于布局多个UI widgets, 即: sprite,label等等
/// class里所有属性按照定义的顺序布局, NOTE: UIWidget 对象必须存活,否则出现意料之外的问题.
/// 
/// 作用: 1) NGUI UI 编辑器很难创建复杂布局. 获取widget对象新的布局也很难,要考虑到widget对象的自身状态，各种约束条件。
///      同时实现并想好各种要考虑的约束条件是非常困难的
/// 
///      2) 新布局广泛依赖CSS, 样式，布局，文本描述等可以与核心布局分离
/// </summary>
public class XLayout : UIWidget
{
    public enum Direction
    {
        Horizontal,
        Vertical,
    };

    /// <summary>
    /// Optional background sprite on this same GameObject, created by SetBkSprite; when it exists,
    /// __Layout stretches it to the final width and height.
    /// </summary>
    UISprite m_bk_sprite;

    public Direction dir
    {
        get { return m_dir; }
        set { m_dir = value; }
    }

    /// <summary>
    /// Stacking axis, vertical unless Init or dir changes it: horizontal places children side by
    /// side and adds up their widths, vertical stacks them and adds up their heights.
    /// </summary>
    public Direction m_dir = Direction.Vertical;

    JsonTree m_css = null; //定制化的CSS
    string m_cssTag;

    /// <summary>
    /// Nullable overrides: when one of these has a value it wins over the CSS lookup in align,
    /// auto_adjust_size or min_size; null means the CSS decides.
    /// </summary>
    public UIWidget.Pivot? m_align;
    public bool? m_autoAdjustSize;
    Vector2? m_minSize;
    /// <summary>
    /// Has a value only between BeginColor and EndColor, and only on this layout; a nested layout
    /// created in between starts with no color of its own.
    /// </summary>
    Color? m_textColor;

    /// <summary>
    /// Layout order of the children; RowLayout places them in this order, and Clear destroys
    /// exactly these objects.
    /// </summary>
    List<UIWidget> m_children = new List<UIWidget>();

    /// <summary>
    /// Starts the widget at its minimum size, so a new layout has a defined size before the first
    /// Layout pass sets it from its children.
    /// </summary>
    public void Init(Direction dir)
    {
        m_dir = dir;
        this.width = minWidth;
        this.height = minHeight;
    }

    public XLayout SetAlign(UIWidget.Pivot align)
    {
        m_align = align;
        return this;
    }

    public XLayout AddVertical()
    {
        return AddLayout(Direction.Vertical);
    }

    public XLayout AddHorizontal()
    {
        return AddLayout(Direction.Horizontal);
    }

    /// <summary>
    /// The nested layout gets no CSS tag, so its css lookups fall through to this layout. It
    /// returns the new layout rather than this, so chained calls continue on the child.
    /// </summary>
    public XLayout AddLayout(Direction dir)
    {
        var layout = NGUITools.AddWidget<XLayout>(this.gameObject);
        layout.Init(dir);
        m_children.Add(layout);

        return layout;
    }

    /// <summary>
    /// Builds the label from this layout's lbl_style. If the style manager returns null, nothing is
    /// registered and the out label is null, but this is still returned so the chain keeps going.
    /// </summary>
    public XLayout AddText(string text, out UILabel widget)
    {
        widget = XStyleMgr.instance.AddWidget<UILabel>(gameObject, lbl_style);
        if (widget == null)
            return this;

        widget.text = __AddBBCode(text);
        __AddWidget(widget);

        return this;
    }

    /// <summary>
    /// The color applies only to text added after this call and before EndColor; labels that
    /// already exist are not recolored.
    /// </summary>
    public XLayout BeginColor(string clr)
    {
        m_textColor = XColorTable.NameToColor(clr);
        return this;
    }

    public void EndColor()
    {
        m_textColor = null;
    }

    public XLayout AddText(string text)
    {
        UILabel label;
        return AddText(text, out label);
    }

    /// <summary>
    /// Same as AddText, except that text is a localization key, resolved with Localization.Get
    /// before the color is wrapped around it.
    /// </summary>
    public XLayout AddTextKey(string text, out UILabel widget)
    {
        widget = XStyleMgr.instance.AddWidget<UILabel>(gameObject, lbl_style);
        if (widget == null)
            return this;

        widget.text = __AddBBCode(Localization.Get(text));
        __AddWidget(widget);

        return this;
    }

    public XLayout AddTextKey(string text)
    {
        UILabel label;
        return AddTextKey(text, out label);
    }

    /// <summary>
    /// With a color active, the result is the tag from ColorToBBCode, then the text, then the
    /// closing "[-]"; e.g. "Hi" comes out as that tag + "Hi" + "[-]". With no color the text is
    /// returned unchanged.
    /// </summary>
    string __AddBBCode(string text)
    {
        if (m_textColor.HasValue)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(XColorTable.ColorToBBCode(m_textColor.Value));
            sb.Append(text);
            sb.Append("[-]");
            return sb.ToString();
        }
        return text;
    }

    public XLayout AddAtlasSprite(string name)
    {
        UISprite sprite;
        return AddAtlasSprite(name, out sprite);
    }

    /// <summary>
    /// Takes the sprite name as given and the atlas the style manager maps to that name. The sprite
    /// is registered for layout only if it was created.
    /// </summary>
    public XLayout AddAtlasSprite(string name, out UISprite sprite)
    {
        sprite = NGUITools.AddSprite(gameObject, XStyleMgr.instance.GetAtlas(name), name);
        if (sprite)
        {
            __AddWidget(sprite);
        }
        return this;
    }

    /// <summary>
    /// Here name is passed to XStyleMgr.AddWidget in the place where the other Add methods pass a
    /// style.
    /// </summary>
    public XLayout AddSprite(string name, out UISprite sprite)
    {
        sprite = XStyleMgr.instance.AddWidget<UISprite>(gameObject, name);
        if (sprite)
        {
            __AddWidget(sprite);
        }
        return this;
    }

    public XLayout AddSprite(string name)
    {
        UISprite sprite;
        return AddSprite(name, out sprite);
    }

    /// <summary>
    /// widget_style is a CSS key, not a style: its value, found through the css chain, names the
    /// style that XStyleMgr builds. E.g. "money_count" is looked up first, and the widget it names
    /// is created.
    /// </summary>
    public XLayout AddWidget(string widget_style, out UIWidget widget)
    {
        widget = XStyleMgr.instance.AddWidget<UIWidget>(gameObject, css.GetString(widget_style));
        if (widget == null)
            return this;

        __AddWidget(widget);

        return this;
    }

    /// <summary>
    /// list is whatever XViewboxList GetComponent finds on the root object of the styled widget.
    /// </summary>
    public XLayout AddViewboxList(string widget_style, out XViewboxList list)
    {
        UIWidget widget;
        AddWidget(widget_style, out widget);
        list = widget.GetComponent<XViewboxList>();
        return this;
    }

    /// <summary>
    /// text is a localization key for SetTextKey. The button's own UIWidget is what gets registered
    /// and sized.
    /// </summary>
    public XLayout AddButton(string text, out UIButton btn)
    {
        btn = XStyleMgr.instance.AddWidget<UIButton>(gameObject, btn_style);
        if (btn == null)
            return this;

        btn.SetTextKey(text);
        __AddWidget(btn.GetComponent<UIWidget>());

        return this;
    }

    /// <summary>
    /// The listener is attached only when the button was actually created.
    /// </summary>
    public XLayout AddButton(string text, EventDelegate.Callback cb)
    {
        UIButton btn;
        AddButton(text, out btn);
        if (btn)
        {
            btn.SetListener(cb);
        }
            
        return this;
    }



    /// <summary>
    /// Only registers the widget for layout; its creator has already parented the GameObject under
    /// this layout.
    /// </summary>
    void __AddWidget(UIWidget widget)
    {
        m_children.Add(widget);
    }

    //
    // Layout
    //
    public void Layout()
    {
        // Depth adjustment runs once, from the object Layout was called on, after the whole tree
        // is placed; nested layouts are laid out through __Layout and do not repeat it.
        __Layout();

        UIMgr.AdjustDepthRecursive(gameObject, true);
    }

    /// <summary>
    /// One pass per layout: nested layouts are laid out, children are measured, this widget's size
    /// is set, and the children are placed.
    /// </summary>
    private void __Layout()
    {
        Vector2 size = Vector2.zero;
        foreach (UIWidget child in m_children)
        {
            var child_widget = child;

            XLayout child_layout = child as XLayout;
            // Recursing first makes a nested layout's width and height final before this layout
            // adds them up.
            if (child_layout)
            {
                child_layout.__Layout();
            }

            // Without auto_adjust_size, children are neither clamped nor measured, and this widget
            // keeps its current size.
            if (auto_adjust_size)
            {
                // Each child is clamped to max_size; when the CSS has no max_width or max_height
                // the limit is Int32.MaxValue, so nothing is cut.
                child_widget.width = (int)Mathf.Min(child_widget.width, max_size.x);
                child_widget.height = (int)Math.Min(child_widget.height, max_size.y);

                // long text
                var label = child_widget as UILabel;
                if (label != null)
                {
                    // ClampContent cuts off text that doesn't fit the clamped size instead of
                    // letting the label grow past it.
                    label.overflowMethod = UILabel.Overflow.ClampContent;
                }

                // Sizes add up along the stacking axis and the largest wins across it: children
                // 100x20 and 80x30 give 180x30 side by side, or 100x50 stacked.
                if (m_dir == Direction.Horizontal)
                {
                    size.x += child_widget.width;
                    size.y = Mathf.Max(size.y, child_widget.height);
                }
                else
                {
                    size.x = Mathf.Max(size.x, child_widget.width);
                    size.y += child_widget.height;
                }
            }
        }

        if (auto_adjust_size)
        {
            // Min is applied before max, so max wins if they conflict; e.g. a measured 180x30 with
            // min_height 40 becomes 180x40.
            size = Vector2.Max(min_size, size);
            size = Vector2.Min(max_size, size);
            this.width = (int)size.x;
            this.height = (int)size.y;
        }

        // The background follows the final size on every pass.
        if (m_bk_sprite)
        {
            m_bk_sprite.width = width;
            m_bk_sprite.height = height;
        }

        // padding, margin and align are read through the css chain at this point, so a tag set
        // before Layout takes effect; the third argument is true only for Horizontal.
        if (m_dir == Direction.Horizontal)
        {
            UIGridEx.RowLayout(this, m_children, true, padding, margin, align, false);
        }
        else
        {
            UIGridEx.RowLayout(this, m_children, false, padding, margin, align, false);
        }
    }

    public void Clear()
    {
        // Destroys each registered child, nested layouts with their subtrees included, and empties
        // the list; the background sprite lives on this object and is kept. Unity's Destroy is
        // deferred to the end of the frame, so the list is cleared at once and the next Layout
        // ignores the dying objects.
        foreach (var child in m_children)
        {
            GameObject.Destroy(child.gameObject);
        }
        m_children.Clear();
    }

    //
    //=======================================================================
    // CSS
    //=======================================================================
    //

    public XLayout SetCSSTag(string tag)
    {
        // Loads the named CSS and sets its prototype to the parent layout's css, or to "default"
        // for a root layout, so keys the tag lacks fall through. The parent is looked up now, so
        // call this after the layout is parented. An unknown tag leaves m_css null, and css keeps
        // using the parent chain.
        m_cssTag = tag;
        m_css = XStyleMgr.instance.GetCSS(m_cssTag);
        if (m_css != null)
        {
            if (parentLayout)
            {
                m_css.prototype = parentLayout.css;
            }
            else
            {
                m_css.prototype = XStyleMgr.instance.GetCSS("default");
            }
        }
        return this;
    }

    public XLayout parentLayout
    {
        // The search starts at transform.parent, so this layout never finds itself; at the top of
        // the tree the result is null.
        get { return NGUITools.FindInParents<XLayout>(transform.parent); }
    }

    /// <summary>
    /// Resolution order: this layout's own tag, then the nearest parent XLayout's css (which
    /// resolves the same way), then the "default" CSS.
    /// </summary>
    public JsonTree css
    {
        get
        {
            if (m_css != null)
                return m_css;

            if (parentLayout)
                return parentLayout.css;

            return XStyleMgr.instance.GetCSS("default");
        }
    }

    /// <summary>
    /// m_minSize, set by AddEmptyRow and AddSeperateBar, wins over min_width and min_height from
    /// the CSS, which default to 0.
    /// </summary>
    public Vector2 min_size
    {
        get
        {
            if (m_minSize.HasValue)
                return m_minSize.Value;

            return new Vector2(
                css.GetInt("min_width", 0),
                css.GetInt("min_height", 0));
        }
    }

    /// <summary>
    /// A missing max_width or max_height means Int32.MaxValue, which acts as no limit.
    /// </summary>
    public Vector2 max_size
    {
        get
        {
            return new Vector2(
                css.GetInt("max_width", Int32.MaxValue),
                css.GetInt("max_height", Int32.MaxValue));
        }
    }

    public string lbl_style
    {
        get { return css.GetString("lbl_style"); }
    }

    public string btn_style
    {
        get { return css.GetString("btn_style"); }
    }

    /// <summary>
    /// True when neither the override nor the CSS key is present.
    /// </summary>
    public bool auto_adjust_size
    {
        get
        {
            if (m_autoAdjustSize.HasValue)
                return m_autoAdjustSize.Value;

            return css.GetBool("auto_adjust_size", true);
        }
        set
        {
            m_autoAdjustSize = value;
        }
    }

    //同parent的位置关系
    public UIWidget.Pivot align
    {
        get
        {
            if (m_align.HasValue)
                return m_align.Value;

            // The CSS value is parsed case-insensitively as a Pivot name; a missing key gives
            // "left", i.e. Pivot.Left. A name that is not a Pivot makes Enum.Parse throw.
            string pivot_str = css.GetString("align", "left");
            return (UIWidget.Pivot)Enum.Parse(typeof(UIWidget.Pivot), pivot_str, true);
        }
        set
        {
            m_align = value;
        }
    }

    public int margin
    {
        get { return css.GetInt("margin"); }
    }

    public int padding
    {
        get { return css.GetInt("padding"); }
    }

    public void SetBkSprite(string name)
    {
        // The background UISprite is added to this object once and reused on later calls.
        if (m_bk_sprite == null)
        {
            m_bk_sprite = gameObject.AddComponent<UISprite>();
        }

        UISpriteData sprite_data = XStyleMgr.instance.GetSprite(name);
        // Sprites whose data has a border are drawn Sliced so they stretch by their borders to the
        // layout size; all others are Simple. The size itself is applied in __Layout.
        m_bk_sprite.type = (sprite_data != null && sprite_data.hasBorder) ? UIBasicSprite.Type.Sliced : UIBasicSprite.Type.Simple;
        m_bk_sprite.atlas = XStyleMgr.instance.GetAtlas(name);
        m_bk_sprite.SetSpriteName(name);
    }

    public void AddEmptyRow(int height)
    {
        // A spacer row with no children. With auto_adjust_size on, an empty layout measures 0x0
        // and is raised to min_size, so the row ends up exactly height tall unless max_height is
        // smaller.
        var layout = AddHorizontal();
        layout.m_minSize = new Vector2(0, height);
    }

    //
    // rewards
    //

    public void AddSeperateBar(string name, int width, int height)
    {
        // A row at least height tall holding one styled sprite. The sprite's width is set before
        // Layout, so auto_adjust_size only clamps it to max_size.
        var layout = AddHorizontal();
        layout.m_minSize = new Vector2(0, height);

        UISprite sprite;
        layout.AddSprite(name, out sprite);
        sprite.width = width;
    }

    public void AddMaxSkillPoints(int count)
    {
        // Two separate rows, the localized label and then the count, e.g. " + 3" for count 3; they
        // sit one below the other when this layout is vertical.
        AddHorizontal().AddTextKey("s_max_skill_points");
        AddHorizontal().AddText(" + " + count);
    }

    public void AddItemList(List<string> item_list)
    {
        // String entries are converted with JsonTree.ToID_CountArray and then shown as a viewbox
        // list.
        AddItemList(JsonTree.ToID_CountArray(item_list));
    }

    public void AddItemList(List<ID_Count> item_list)
    {
        XViewboxList viewboxList;
        // The list's style comes from the "viewbox_list_style" CSS entry, and the second argument
        // to SetItemList is always true here.
        AddViewboxList("viewbox_list_style", out viewboxList);
        viewboxList.SetItemList(item_list, true);
    }

    public bool AddItemNeedList(List<string> item_list)
    {
        return AddItemNeedList(JsonTree.ToID_CountArray(item_list));
    }

    /// <summary>
    /// One horizontal row with an XItemNeed widget for each entry whose count is positive; entries
    /// with zero or negative counts are skipped and never make the result false. It returns true
    /// only if the main actor holds at least the needed count of every shown item, e.g. needing 5
    /// while holding 3 gives false. An empty list gives an empty row and true.
    /// </summary>
    public bool AddItemNeedList(List<ID_Count> ids)
    {
        var layout = AddHorizontal();

        ItemController controller = GlobalManager.main_actor.GetItemController();
        bool enough = true;
        for (int i = 0; i < ids.Count; ++i)
        {
            int need_count = ids[i].count;
            if (need_count <= 0)
                continue;

            UIWidget widget;
            layout.AddWidget("item_need_style", out widget);
            var item_need = widget.GetComponentInChildren<XItemNeed>();
            item_need.item_id = ids[i].id;
            item_need.need_count = need_count;

            if (controller.GetItemCount(ids[i].id) < need_count)
                enough = false;
        }

        return enough;
    }

    /// <summary>
    /// Reward row showing " X count" next to the diamond icon in the "money_count" style; AddMoney,
    /// AddHonor, AddEMedal, AddEnergy, AddExp and AddStamina differ only in the sprite name.
    /// </summary>
    public void AddDiamond(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_count", out widget);

        widget.GetComponentInChildren<UILabel>().text = " X " + count;
        widget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_diamond");
    }

    /// <summary>
    /// Cost row: the label shows the plain count, white when the "diamond" property is at least
    /// count and red otherwise, and the same test is returned; e.g. 50 held against 80 needed gives
    /// red and false.
    /// </summary>
    public bool AddDiamondNeed(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_need_style", out widget);

        var lbl = widget.GetComponentInChildren<UILabel>();
        lbl.text = count.ToString();
        widget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_diamond");

        bool b = GlobalManager.main_actor.GetPropController().GetInt("diamond") >= count;
        lbl.color = b ? Color.white : Color.red;

        return b;
    }

    public void AddMoney(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_count", out widget);

        widget.GetComponentInChildren<UILabel>().text = " X " + count;
        widget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_coin");
    }

    public bool AddMoneyNeed(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_need_style", out widget);

        // Unlike AddDiamondNeed, the label is driven by XMoneyNeed, which is added to the widget
        // if it is missing; the returned flag compares the "money" property with count.
        XMoneyNeed w = widget.gameObject.CheckAddComponent<XMoneyNeed>();
        w.SetMoneyCount(count);
        widget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_coin");

        return GlobalManager.main_actor.GetPropController().GetInt("money") >= count;
    }
    public void AddHonor(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_count", out widget);

        widget.GetComponentInChildren<UILabel>().text = " X " + count;
        widget.GetComponentInChildren<UISprite>().SetSpriteName("arena_honor");
    }

    public void AddEMedal(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_count", out widget);

        widget.GetComponentInChildren<UILabel>().text = " X " + count;
        widget.GetComponentInChildren<UISprite>().SetSpriteName("icon_adventure_medal");
    }

    public void AddEnergy(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_count", out widget);

        widget.GetComponentInChildren<UILabel>().text = " X " + count;
        widget.GetComponentInChildren<UISprite>().SetSpriteName("icon_energy");
    }

    public void AddExp(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_count", out widget);

        widget.GetComponentInChildren<UILabel>().text = " X " + count;
        widget.GetComponentInChildren<UISprite>().SetSpriteName("EXP");
    }

    public void AddStamina(int count)
    {
        UIWidget widget;

        AddHorizontal()
            .AddWidget("money_count", out widget);

        widget.GetComponentInChildren<UILabel>().text = " X " + count;
        widget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_stamina");
    }

    /// <summary>
    /// Adds one row per nonzero amount in a fixed order (money, diamond, exp, honor, energy,
    /// stamina, e_medal), then the item list if it has entries. Only zero is skipped, so negative
    /// amounts are shown too. Layout still has to be called afterwards.
    /// </summary>
    public void AddRewards(JsonTree cfg)
    {
        // money
        int money = cfg.GetInt("money");
        if (money != 0)
        {
            this.AddMoney(money);
        }

        // diamond
        int diamond = cfg.GetInt("diamond");
        if (diamond != 0)
        {
            this.AddDiamond(diamond);
        }

        // exp
        int exp = cfg.GetInt("exp");
        if (exp != 0)
        {
            this.AddExp(exp);
        }
        // honor
        int honor = cfg.GetInt("honor");
        if (honor != 0)
        {
            this.AddHonor(honor);
        }

        // energy
        int energy = cfg.GetInt("energy");
        if (energy != 0)
        {
            this.AddEnergy(energy);
        }

        // stamina
        int stamina = cfg.GetInt("stamina");
        if (stamina != 0)
        {
            this.AddStamina(stamina);
        }

        // e_medal
        int e_medal = cfg.GetInt("e_medal");
        if (e_medal != 0)
        {
            this.AddEMedal(e_medal);
        }

        // item list
        List<string> item_list = cfg.GetStringList("item_list");
        if (item_list.Count != 0)
        {
            this.AddItemList(item_list);
        }
    }
}
