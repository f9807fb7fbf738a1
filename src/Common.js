// Script shared by the pages.

// Fits the frame that holds the page to the page's height, when the page is in one.
function height() {
    if (window.frameElement)
        window.frameElement.style.height = document.body.scrollHeight + 'px';
}

// Offers the matches of kind for what is typed in obj; the code of the match picked (or the text as typed,
// when it matches nothing) goes into the hidden field obj.id + '_hidden'.
function CallAjax(obj, kind, e) {
    var hidden = document.getElementById(obj.id + '_hidden');
    var list = document.getElementById(obj.id + '_list') || document.body.appendChild(document.createElement('datalist'));
    list.id = obj.id + '_list';
    obj.setAttribute('list', list.id);
    obj.oninput = function () { CallAjax(obj, kind); };
    hidden.value = obj.value;
    for (var i = 0; i < list.options.length; i++)
        if (list.options[i].value == obj.value) {
            hidden.value = list.options[i].getAttribute('data-code');
            return;
        }
    var x = new XMLHttpRequest();
    x.open('GET', 'Lookup.ashx?kind=' + kind + '&q=' + encodeURIComponent(obj.value), true);
    x.onload = function () {
        list.innerHTML = '';
        x.responseText.split('\n').forEach(function (row) {
            var field = row.split('|');
            if (field.length < 2) return;
            var option = list.appendChild(document.createElement('option'));
            option.value = field[1];
            option.setAttribute('data-code', field[0]);
        });
    };
    x.send();
}
