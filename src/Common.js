// Script shared by the pages.

// Fits the frame that holds the page to the page's height, when the page is in one.
function height() {
    if (window.frameElement)
        window.frameElement.style.height = document.body.scrollHeight + 'px';
}

// Offers the matches of kind for what is typed in obj; the code of the match (or the text as typed,
// when nothing matches) goes into the hidden field obj.id + '_hidden'.
function CallAjax(obj, kind, e) {
    var x = new XMLHttpRequest();
    x.open('GET', 'Lookup.ashx?kind=' + kind + '&q=' + encodeURIComponent(obj.value), true);
    x.onload = function () {
        var list = document.getElementById(obj.id + '_list') || document.body.appendChild(document.createElement('datalist'));
        var hidden = document.getElementById(obj.id + '_hidden');
        list.id = obj.id + '_list';
        list.innerHTML = '';
        obj.setAttribute('list', list.id);
        obj.oninput = function () { CallAjax(obj, kind); };
        hidden.value = obj.value;
        x.responseText.split('\n').forEach(function (row) {
            var field = row.split('|');
            if (field.length < 2) return;
            list.appendChild(document.createElement('option')).value = field[1];
            if (field[1] == obj.value) hidden.value = field[0];
        });
    };
    x.send();
}
